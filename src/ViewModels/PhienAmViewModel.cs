/*
 * Drives the voice-typing page. It reports whether Windows 11, the Vietnamese language, a
 * microphone and the VelsaRen engine are present, lets the user start or stop listening through
 * the engine, and reads the transcript back with a Vietnamese voice. A 250 ms DispatcherTimer
 * calls Poll to copy the engine's state (running, listening, busy, hotkey held) into bindable
 * properties, and rechecks prerequisites every eighth tick. The timer runs only between
 * Activate(true) and Activate(false). Each status setter raises the derived Missing, Description
 * and hint properties and asks WPF to requery commands, so buttons follow the state. The chosen
 * hotkey is read from and saved to the INI file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TelsaVio.Services;
using WinClipboard = System.Windows.Clipboard;

namespace TelsaVio.ViewModels;

/// <summary>
/// Phiên âm: gõ bằng giọng nói. Windows 11 nhận dạng giọng nói tiếng Việt,
/// VelsaRen bật/tắt việc nghe bằng phím tắt.
/// </summary>
public sealed class PhienAmViewModel : ObservableObject
{
    /// <summary>
    /// INI key under AppPaths.Section5 holding the hotkey as text, for example "Ctrl+Alt+H".
    /// </summary>
    public const string KeyHotkey = "PhienAmHotkey";

    private readonly MainViewModel _main;
    private readonly IniFile _ini;
    /// <summary>
    /// When true, hotkey changes are not written to the INI file and both install commands stay
    /// disabled.
    /// </summary>
    private readonly bool _readOnly;
    private readonly DispatcherTimer _poll;
    /// <summary>
    /// Counts Poll calls so prerequisites are rechecked only on every eighth call; it is never
    /// reset.
    /// </summary>
    private int _pollCount;
    private HotkeyOption _hotkey;

    /// <summary>Gợi ý phím tắt.</summary>
    public static readonly IReadOnlyList<HotkeyOption> Hotkeys = new[]
    {
        new HotkeyOption("Ctrl+Alt+H", "Nên dùng: dễ nhớ như Win+H của Windows, không trùng với trình duyệt."),
        new HotkeyOption("Ctrl+Shift+D", "Trùng phím của trình duyệt: Ctrl+Shift+D mở cửa sổ gỡ lỗi hoặc đánh dấu tất cả các thẻ."),
        new HotkeyOption("Ctrl+Shift+Space", "Trùng phím dấu cách không ngắt dòng của Word."),
        new HotkeyOption("Ctrl+Alt+Space", "Một số chương trình đã dùng phím này."),
    };

    public PhienAmViewModel(MainViewModel main, bool readOnly)
    {
        _main = main;
        _readOnly = readOnly;
        _ini = main.Store.Ini;
        // The stored hotkey text is read, or the first suggestion (Ctrl+Alt+H) if nothing is
        // stored.
        var keys = _ini.Get(AppPaths.Section5, KeyHotkey, Hotkeys[0].Keys);
        // The match ignores case, so "ctrl+alt+h" selects the listed option. Text that matches no
        // suggestion, such as "Ctrl+F9", becomes a custom option, and HotkeyOptions later appends
        // it to the list.
        _hotkey = Hotkeys.FirstOrDefault(h => string.Equals(h.Keys, keys, StringComparison.OrdinalIgnoreCase))
                  ?? new HotkeyOption(keys, "Phím tắt riêng (VELSAREN.INI).");

        // Offered only while no install is running, Vietnamese is missing and the page is not
        // read-only.
        InstallCommand = new RelayCommand(_ => Install(), _ => !_installing && !_vietnamese && !_readOnly);
        OpenLanguageSettingsCommand = new RelayCommand(() => ShellLauncher.Open("ms-settings:regionlanguage"));
        OpenSoundSettingsCommand = new RelayCommand(() => ShellLauncher.Open("ms-settings:sound"));
        ClearCommand = new RelayCommand(_ => Clear(), _ => Text.Length > 0);
        CopyCommand = new RelayCommand(_ => Copy(), _ => Text.Length > 0);
        InstallVoiceCommand = new RelayCommand(_ => InstallVoice(), _ => !_installingVoice && !_voiceReady && !_readOnly);
        // Stays enabled while speaking so the same button can stop playback; otherwise it needs an
        // installed voice and non-blank text.
        SpeakCommand = new RelayCommand(_ => Speak(), _ => Speaking || (VoiceReady && Text.Trim().Length > 0));
        // Speaking drives bindings and command requery, so it is reset through the application
        // dispatcher; with no Application.Current nothing is reset.
        _voice.Ended += () => Application.Current?.Dispatcher.BeginInvoke(() => Speaking = false);

        // Created stopped; only Activate(true) starts it.
        _poll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        _poll.Tick += (_, _) => Poll();

        // Fills the state once at construction, before Activate is ever called.
        CheckPrerequisites();
        Poll();
    }

    public ICommand InstallCommand { get; }
    public ICommand OpenLanguageSettingsCommand { get; }
    public ICommand OpenSoundSettingsCommand { get; }
    public ICommand ClearCommand { get; }
    public ICommand CopyCommand { get; }
    public ICommand SpeakCommand { get; }
    public ICommand InstallVoiceCommand { get; }

    /// <summary>Bật: kiểm tra lại và theo dõi trạng thái. Tắt: ngừng theo dõi và ngừng đọc.</summary>
    public void Activate(bool on)
    {
        // Turning on checks and polls at once, so the view does not wait for the first 250 ms
        // tick.
        if (on)
        {
            CheckPrerequisites();
            Poll();
            _poll.Start();
        }
        else
        {
            _poll.Stop();
            // Turning off also stops any read-back in progress.
            _voice.Stop();
        }
    }

    // ---- Trạng thái: đã sẵn sàng đọc chưa, vì sao chưa ----

    public bool VietnameseReady
    {
        get => _vietnamese;
        // Set returns true only on a real change, so the notification cascade in OnReadyChanged
        // runs only then.
        private set { if (Set(ref _vietnamese, value)) OnReadyChanged(); }
    }

    public bool MicrophoneReady
    {
        get => _microphone;
        private set { if (Set(ref _microphone, value)) OnReadyChanged(); }
    }

    public bool EngineRunning
    {
        get => _running;
        private set { if (Set(ref _running, value)) OnReadyChanged(); }
    }

    /// <summary>Windows có nhận dạng giọng nói tiếng Việt không.</summary>
    public bool WindowsReady => Windows11;
    public bool WindowsMissing => !Windows11;
    public string WindowsDescription => Windows11
        ? "Đã có: Windows 11 nhận dạng giọng nói tiếng Việt."
        : "Phiên âm chỉ dùng được từ Windows 11. Windows 10 không nhận dạng giọng nói tiếng Việt.";

    public bool VietnameseMissing => !VietnameseReady;
    public bool MicrophoneMissing => !MicrophoneReady;
    public bool EngineMissing => !EngineRunning;

    public string VietnameseDescription => VietnameseReady
        ? "Đã cài. Khi đọc, VelsaRen tạm chuyển ngôn ngữ nhập sang tiếng Việt rồi trả lại như cũ."
        : _installing ? "Đang cài tiếng Việt…"
        : "Cần có để Windows nhận dạng giọng nói tiếng Việt. Bàn phím hiện tại được giữ nguyên.";

    public string MicrophoneDescription => MicrophoneReady
        ? "Đã có micro."
        : "Không tìm thấy micro. Hãy cắm micro hoặc tai nghe.";

    public string EngineDescription => EngineRunning
        ? "Đang chạy: phím tắt sẵn sàng."
        : "Chưa chạy: hãy mở VelsaRen để dùng Phiên âm.";

    public bool Installing
    {
        get => _installing;
        private set { if (Set(ref _installing, value)) OnPropertyChanged(nameof(VietnameseDescription)); }
    }

    /// <summary>Đủ mọi thứ để bấm đọc.</summary>
    public bool Ready => WindowsReady && VietnameseReady && MicrophoneReady && EngineRunning;

    /// <summary>
    /// Raises every derived property that reads the three readiness flags, including HotkeyTaken,
    /// which depends on EngineRunning. A new property built from these flags must be added here, or
    /// its binding goes stale.
    /// </summary>
    private void OnReadyChanged()
    {
        OnPropertyChanged(nameof(VietnameseMissing));
        OnPropertyChanged(nameof(MicrophoneMissing));
        OnPropertyChanged(nameof(EngineMissing));
        OnPropertyChanged(nameof(VietnameseDescription));
        OnPropertyChanged(nameof(MicrophoneDescription));
        OnPropertyChanged(nameof(EngineDescription));
        OnPropertyChanged(nameof(Ready));
        OnPropertyChanged(nameof(StartHint));
        OnPropertyChanged(nameof(HotkeyTaken));
        // Makes WPF re-evaluate each RelayCommand's CanExecute; for example, InstallCommand greys
        // out once Vietnamese is detected.
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }

    private void CheckPrerequisites()
    {
        // Runs at construction, on Activate(true), after each install, after a failed read-back
        // and on every eighth poll.
        VietnameseReady = WindowsSpeech.VietnameseInstalled();
        MicrophoneReady = WindowsSpeech.MicrophoneAvailable();
        VoiceReady = VietnameseVoice.Installed();
    }

    // ---- Giọng đọc tiếng Việt (cho nút Nghe lại) ----

    public bool VoiceReady
    {
        get => _voiceReady;
        private set
        {
            if (!Set(ref _voiceReady, value)) return;
            OnPropertyChanged(nameof(VoiceMissing));
            OnPropertyChanged(nameof(VoiceDescription));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool VoiceMissing => !VoiceReady;

    public string VoiceDescription => VoiceReady
        ? "Đã có: nút Nghe lại đọc to văn bản bằng giọng tiếng Việt của Windows."
        : _installingVoice
            ? "Đang cài giọng đọc… Windows tải về từ Internet, có thể mất vài phút."
            : "Không bắt buộc, để nghe lại văn bản. Windows sẽ hỏi quyền quản trị để cài.";

    public bool InstallingVoice
    {
        get => _installingVoice;
        private set { if (Set(ref _installingVoice, value)) OnPropertyChanged(nameof(VoiceDescription)); }
    }

    /// <summary>
    /// InstallingVoice is true around the await, so the command disables and the description shows
    /// progress. Afterwards the real state is read back with CheckPrerequisites.
    /// </summary>
    private async void InstallVoice()
    {
        InstallingVoice = true;
        var result = await WindowsSpeech.InstallVoiceAsync();
        InstallingVoice = false;
        CheckPrerequisites();
        // Success is judged by VoiceReady, not by the installer result. A Cancelled result shows
        // no message; any other failure offers the language settings.
        if (VoiceReady)
        {
            _main.ShowStatus("Đã cài giọng đọc tiếng Việt: hãy đóng rồi mở lại cửa sổ VelsaRen", StatusKind.Success);
        }
        else if (result != WindowsSpeech.VoiceInstall.Cancelled)
        {
            _main.ShowStatus("Không cài được giọng đọc", StatusKind.Error, "Mở cài đặt ngôn ngữ",
                () => ShellLauncher.Open("ms-settings:regionlanguage"));
        }
    }

    /// <summary>
    /// Same pattern as InstallVoice, except that the message follows the installer's ok flag.
    /// </summary>
    private async void Install()
    {
        Installing = true;
        var ok = await WindowsSpeech.InstallVietnameseAsync();
        Installing = false;
        CheckPrerequisites();
        if (ok)
        {
            _main.ShowStatus("Đã cài tiếng Việt trong Windows", StatusKind.Success);
        }
        else
        {
            _main.ShowStatus("Không cài được tiếng Việt", StatusKind.Error, "Mở cài đặt ngôn ngữ",
                () => ShellLauncher.Open("ms-settings:regionlanguage"));
        }
    }

    // ---- Trạng thái đang đọc và kết quả ----

    /// <summary>Windows đang nghe.</summary>
    public bool Listening
    {
        get => _listening;
        private set { if (Set(ref _listening, value)) OnStateChanged(); }
    }

    /// <summary>VelsaRen đang chuẩn bị bộ đọc: chưa phải đang nghe.</summary>
    public bool Busy
    {
        get => _busy;
        private set { if (Set(ref _busy, value)) OnStateChanged(); }
    }

    /// <summary>
    /// Listening wins over Busy: the label shows "Dừng đọc" while listening and "Đang chuẩn bị…"
    /// while the engine prepares.
    /// </summary>
    public string StartLabel => Listening ? "Dừng đọc" : Busy ? "Đang chuẩn bị…" : "Bắt đầu đọc";

    /// <summary>Gợi ý dưới nút đọc.</summary>
    public string StartHint
    {
        get
        {
            // Conditions are checked in a fixed order, so only the first missing one is shown; the
            // engine check comes before the language check.
            if (!WindowsReady) return "Cần Windows 11.";
            if (!EngineRunning) return "Hãy mở VelsaRen trước.";
            if (!VietnameseReady) return "Hãy cài tiếng Việt trước.";
            if (!MicrophoneReady) return "Cần có micro.";
            return Listening ? "Đang nghe… Hãy đọc, chữ sẽ hiện trong ô bên dưới."
                             : "Nhấn nút rồi đọc to, rõ ràng. Cần có Internet.";
        }
    }

    private void OnStateChanged()
    {
        OnPropertyChanged(nameof(StartLabel));
        OnPropertyChanged(nameof(StartHint));
    }

    /// <summary>Văn bản trong ô phiên âm.</summary>
    public string Text
    {
        get => _text;
        // Null is stored as "", so the Text.Length checks in CanExecute always have a string. The
        // requery enables Clear, Copy and Speak as text appears.
        set { if (Set(ref _text, value ?? "")) System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
    }

    // ---- Bấm bắt đầu / dừng ----

    public void Toggle(nint target)
    {
        // Asks the engine to toggle listening for the target window; false is reported as the
        // engine not running.
        if (!Velsaren5.TogglePhienAm(target))
        {
            _main.ShowStatus("VelsaRen chưa chạy", StatusKind.Error);
            return;
        }
        // Shows "Đang chuẩn bị…" at once; the next Poll overwrites Busy with the engine's own
        // value.
        Busy = true;
    }

    // ---- Nghe lại văn bản, thao tác trên văn bản ----

    public bool Speaking
    {
        get => _speaking;
        private set
        {
            if (!Set(ref _speaking, value)) return;
            OnPropertyChanged(nameof(SpeakLabel));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    public string SpeakLabel => Speaking ? "Dừng" : "Nghe lại";

    private async void Speak()
    {
        // A second press while speaking only calls Stop; this path does not clear Speaking itself.
        if (Speaking) { _voice.Stop(); return; }

        Speaking = true;
        // Defaults to NoVoice, so a COM or access exception falls through to the "no Vietnamese
        // voice" error.
        var result = VietnameseVoice.Result.NoVoice;
        try { result = await _voice.SpeakAsync(Text); }
        catch (Exception ex) when (ex is COMException or UnauthorizedAccessException) { }
        // Started leaves Speaking true; only the other results clear it and recheck the voice.
        if (result == VietnameseVoice.Result.Started) return;
        Speaking = false;
        CheckPrerequisites();
        if (result == VietnameseVoice.Result.ReopenNeeded)
        {
            _main.ShowStatus("Giọng đọc vừa cài: hãy đóng rồi mở lại cửa sổ VelsaRen", StatusKind.Normal);
        }
        else
        {
            _main.ShowStatus("Không đọc được: chưa có giọng tiếng Việt", StatusKind.Error,
                "Mở cài đặt ngôn ngữ", () => ShellLauncher.Open("ms-settings:regionlanguage"));
        }
    }

    private void Copy()
    {
        // If the clipboard throws ExternalException, the method returns without any status
        // message.
        try { WinClipboard.SetText(Text); }
        catch (ExternalException) { return; }
        _main.ShowStatus("Đã chép văn bản", StatusKind.Success);
    }

    /// <summary>Xoá hết rồi cho phép bấm Hoàn tác.</summary>
    private void Clear()
    {
        // The old text is captured in the closure, so the status bar's undo action can restore it.
        var before = Text;
        Text = "";
        _main.ShowStatus("Đã xoá văn bản —", StatusKind.Normal, "Hoàn tác", () => Text = before);
    }

    // ---- Theo dõi trạng thái ----

    private void Poll()
    {
        // A null state means the engine is not running. Listening and Busy then become false, and
        // HotkeyOk becomes true so that HotkeyTaken stays false.
        var state = Velsaren5.PhienAm();
        EngineRunning = state is not null;
        Listening = state?.Listening ?? false;
        Busy = state?.Busy ?? false;
        HotkeyOk = state?.HotkeyOk ?? true;
        // Kiểm tra lại điều kiện: mỗi 8 lần (~2s)
        if (++_pollCount % 8 == 0)
        {
            CheckPrerequisites();
        }
    }

    /// <summary>Phím tắt gợi ý; nếu đã đặt bằng tay thì vẫn hiện cho đổi.</summary>
    public IReadOnlyList<HotkeyOption> HotkeyOptions
        => Hotkeys.Contains(_hotkey) ? Hotkeys : Hotkeys.Append(_hotkey).ToList();

    public HotkeyOption Hotkey
    {
        get => _hotkey;
        set
        {
            // A null value, as from a cleared selection, is ignored. The INI file is written only
            // on a real change and only when not read-only.
            if (value is null || !Set(ref _hotkey, value)) return;
            if (!_readOnly) _ini.Set(AppPaths.Section5, KeyHotkey, value.Keys);
            OnPropertyChanged(nameof(HotkeyKeys));
            OnPropertyChanged(nameof(HotkeyNote));
        }
    }

    public string HotkeyKeys => _hotkey.Keys;
    public string HotkeyNote => _hotkey.Note;

    private bool _hotkeyOk = true;

    public bool HotkeyOk
    {
        get => _hotkeyOk;
        private set
        {
            if (Set(ref _hotkeyOk, value)) OnPropertyChanged(nameof(HotkeyTaken));
        }
    }

    /// <summary>VelsaRen đang chạy mà không giữ được phím: phím tắt bị phần mềm khác chiếm.</summary>
    public bool HotkeyTaken => EngineRunning && !HotkeyOk;

    /// <summary>
    /// Build 22000 is the first Windows 11 build; the value is computed once per process.
    /// </summary>
    private static readonly bool Windows11 = Environment.OSVersion.Version.Build >= 22000;

    private bool _vietnamese, _microphone, _running, _listening, _busy, _installing, _voiceReady, _speaking, _installingVoice;
    /// <summary>
    /// One voice instance serves the view model's whole lifetime, so Stop and the Ended handler act
    /// on whatever is currently being spoken.
    /// </summary>
    private readonly VietnameseVoice _voice = new();

    private string _text = "";
}
