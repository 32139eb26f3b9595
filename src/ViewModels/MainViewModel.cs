using System;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using TelsaVio.Services;
using System.ComponentModel;

namespace TelsaVio.ViewModels;

/// <summary>
/// Values follow declared order from 0. Inserting a member shifts later ones.
/// </summary>
public enum AppPage { DieuChinh, HoanChuyen, TocKy, PhienAm, KyThuat, BienSoan }

/// <summary>Root view-model: giao diện chính, trang đang hiện và vùng nhắn nhanh.</summary>
public sealed class MainViewModel : ObservableObject
{
    /// <summary>Thông báo tự biến mất sau một lúc; thông báo lỗi thì giữ lâu hơn để kịp đọc.</summary>
    private static readonly TimeSpan StatusDuration = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan ErrorDuration = TimeSpan.FromSeconds(8);

    private readonly DispatcherTimer _statusTimer;
    private bool _statusHeld;

    private AppPage _page;
    private StatusKind _statusKind;
    private Action? _statusAction;
    private string _statusMessage = "";
    private string _statusActionLabel = "";

    public MainViewModel(SettingsStore store)
    {
        Store = store;
        store.PropertyChanged += OnStoreChanged;

        // The interval is replaced by each ShowStatus call.
        _statusTimer = new DispatcherTimer { Interval = StatusDuration };
        _statusTimer.Tick += (_, _) => ClearStatus();

        NavigateCommand = new RelayCommand(p => { if (p is AppPage page) CurrentPage = page; });
        ToggleVietnameseCommand = new RelayCommand(() => IsVietnamese = !IsVietnamese);
        StatusActionCommand = new RelayCommand(() =>
        {
            // Copied first because ClearStatus nulls the field; clearing before invoking also lets
            // the action show its own status.
            var action = _statusAction;
            ClearStatus();
            action?.Invoke();
        });

        var version = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(5, 0);
        VersionShort = $"{version.Major}.{version.Minor}";
    }

    public SettingsStore Store { get; }

    private void OnStoreChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(SettingsStore.UsedCode):
                OnPropertyChanged(nameof(CodeName));
                break;
            case nameof(SettingsStore.ActiveKeySet):
            case nameof(SettingsStore.DoubleLetter):
            case nameof(SettingsStore.GetKeySet):
                OnPropertyChanged(nameof(KeyPresetName));
                OnPropertyChanged(nameof(ContextMessage));
                break;
            case nameof(SettingsStore.TocKy):
                OnPropertyChanged(nameof(ContextMessage));
                break;
            case nameof(SettingsStore.Vietnamese):
                OnPropertyChanged(nameof(IsVietnamese));
                OnPropertyChanged(nameof(StateText));
                break;
        }
    }

    public ICommand NavigateCommand { get; }
    public ICommand ToggleVietnameseCommand { get; }
    public ICommand StatusActionCommand { get; }
    public string VersionShort { get; }

    // ---- Điều hướng ----

    public AppPage CurrentPage
    {
        get => _page;
        // ContextMessage depends on the page, so it is raised only when the page really changed.
        set { if (Set(ref _page, value)) OnPropertyChanged(nameof(ContextMessage)); }
    }

    // ---- Trạng thái trên trang chính, tự đọc lại khi setting đổi ở nơi khác (hotkey, tray) ----

    /// <summary>Bật/tắt gõ tiếng Việt.</summary>
    public bool IsVietnamese
    {
        get => Store.Vietnamese;
        set => Store.Vietnamese = value;
    }

    public string StateText => IsVietnamese ? "Đang hoạt động" : "Đã tắt";

    /// <summary>Tên bảng mã đang dùng.</summary>
    public string CodeName => CodeCatalog.Find(Store.UsedCode).Label;

    public bool TocKyOn => Store.TocKy;

    /// <summary>Tên kiểu phím đang gõ, nhận ra từ bộ phím đã lưu.</summary>
    public string KeyPresetName => SettingsStore.Detect(Store.ActiveKeySet, Store.GetKeySet(0), Store.DoubleLetter) switch
    {
        KeyPreset.Function => "F1–F9",
        KeyPreset.Vni => "VNI",
        KeyPreset.Viqr => "VIQR",
        KeyPreset.Telex => "Telex",
        _ => "Tùy chỉnh",
    };

    /// <summary>
    /// Dòng chú thích nhỏ dưới mỗi trang, đưa tính năng riêng của từng trang ra trước. Trang không có
    /// gì đặc biệt thì hiện phiên bản.
    /// </summary>
    public string ContextMessage => CurrentPage switch
    {
        AppPage.DieuChinh => "Ctrl+Shift để đổi cách đánh",
        AppPage.HoanChuyen => "Ctrl+Shift+C để hoán chuyển Clipboard",
        AppPage.TocKy => TocKyOn ? "Tốc ký: bật" : "Tốc ký: tắt",
        AppPage.KyThuat => "Nhấn vào ô rồi gõ phím muốn dùng · Áp dụng để lưu",
        AppPage.PhienAm => "Đọc tiếng Việt, VelsaRen gõ giúp bạn",
        _ => $"VelsaRen {VersionShort}",
    };

    // ---- Thông báo tại chỗ ----

    public string StatusMessage
    {
        get => _statusMessage;
        private set => Set(ref _statusMessage, value);
    }

    public StatusKind StatusKind
    {
        get => _statusKind;
        private set => Set(ref _statusKind, value);
    }

    public string StatusActionLabel
    {
        get => _statusActionLabel;
        private set => Set(ref _statusActionLabel, value);
    }

    public bool HasStatus => StatusMessage.Length > 0;

    /// <summary>Hiện một thông báo tại chỗ thay cho popup; <paramref name="actionLabel"/> rỗng nghĩa là không có nút.</summary>
    public void ShowStatus(string message, StatusKind kind, string actionLabel = "", Action? action = null)
    {
        _statusAction = action;
        StatusActionLabel = actionLabel;
        StatusKind = kind;
        StatusMessage = message;
        // HasStatus is computed and raises nothing itself.
        OnPropertyChanged(nameof(HasStatus));

        // Stopping restarts the countdown, so each new message gets the full time: 8 s for errors,
        // 5 s otherwise.
        _statusTimer.Stop();
        _statusTimer.Interval = kind == StatusKind.Error ? ErrorDuration : StatusDuration;
        // While held the timer stays stopped; HoldStatus(false) starts it.
        if (!_statusHeld) _statusTimer.Start();
    }

    /// <summary>Giữ nguyên thông báo chừng nào con trỏ còn nằm trên nó, và đếm giờ lại khi nhả ra.</summary>
    public void HoldStatus(bool hold)
    {
        _statusHeld = hold;
        // With no message only the flag is kept, so no timer runs for an empty strip.
        if (!HasStatus) return;
        _statusTimer.Stop();
        // Releasing starts the full interval again, not the time left.
        if (!hold) _statusTimer.Start();
    }

    private void ClearStatus()
    {
        _statusTimer.Stop();
        _statusAction = null;
        StatusActionLabel = "";
        StatusMessage = "";
        StatusKind = StatusKind.Normal;
        OnPropertyChanged(nameof(HasStatus));
    }
}
