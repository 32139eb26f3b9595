using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using TelsaVio.Controls;
using TelsaVio.Services;

namespace TelsaVio.ViewModels;

/// <summary>Kỹ thuật: bảng mã, phím chuẩn, phím tùy chỉnh và xung đột phím.</summary>
public sealed class KyThuatViewModel : ObservableObject
{
    private const string PreviewSample = "Xưởng Gỗ Đồng Xanh — ăâđêôơư";

    private readonly MainViewModel _main;
    private readonly SettingsStore _store;
    /// <summary>
    /// Read once here; the preview font and text both use this copy for as long as the page lives.
    /// </summary>
    private readonly byte[] _ini;
    /// <summary>
    /// True while LoadKeys fills the tiles, so edit callbacks raised by that load are not taken as
    /// user edits.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set when the tile keys differ from the stored key set and have not been applied yet.
    /// </summary>
    private bool _pending;
    /// <summary>
    /// Keeps Custom shown even when the tiles happen to match a known preset, which Detect would
    /// otherwise report.
    /// </summary>
    private bool _customChosen;
    private string _conflictMessage = "";

    public IReadOnlyList<KeyPresetOption> Presets { get; } =
    [
        new(KeyPreset.Function, "Phím chức năng (F1 F2 …)"),
        new(KeyPreset.Vni,      "Kiểu VNI (1 2 3 4 …)"),
        new(KeyPreset.Viqr,     "Kiểu VIQR (' ` ? ~ .)"),
        new(KeyPreset.Telex,    "Kiểu Telex (s f r x j)"),
        new(KeyPreset.Custom,   "Tùy chỉnh (custom)")
    ];

    public KyThuatViewModel(MainViewModel main)
    {
        _main = main;
        _store = main.Store;
        _ini = CodeCatalog.DefinitionsIni(_store.Ini.Path);

        // Tile order follows Marks, so tile i takes keys[i]; indices 5, 6, 7 and 8 below mean â,
        // ơ, ă and đ.
        Tiles = Marks.Select(m => new KeyTileViewModel(m.Letter, m.Name, OnKeysEdited)).ToList();
        // The escape key is the tenth entry, keys[9].
        Escape = new KeyTileViewModel("", "Nút thoát", OnKeysEdited);
        LoadKeys();

        _store.PropertyChanged += OnStoreChanged;

        ResetCommand = new RelayCommand(Reset);
        InstallFontCommand = new RelayCommand(() => ShellLauncher.Open("https://www.typing-tool.example/"));
        // WPF does not watch _pending or ConflictMessage, so OnKeysEdited and Apply force a
        // requery.
        ApplyCommand = new RelayCommand(_ => Apply(), _ => _pending && ConflictMessage.Length == 0);
    }

    public ICommand ResetCommand { get; }
    public ICommand InstallFontCommand { get; }
    public ICommand ApplyCommand { get; }

    private void OnStoreChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(SettingsStore.UsedCode):
            {
                OnPropertyChanged(nameof(SelectedTable));
                OnPreviewChanged();
                break;
            }
            case nameof(SettingsStore.ActiveKeySet):
            {
                LoadKeys();
                OnPropertyChanged(nameof(SelectedPreset));
                OnFreeMarkingChanged();
                break;
            }
            case nameof(SettingsStore.GetKeySet):
            {
                // While edits are pending, a key set change from elsewhere does not overwrite the
                // unapplied tiles.
                if (!_pending)
                    LoadKeys();
                OnPropertyChanged(nameof(SelectedPreset));
                OnFreeMarkingChanged();
                break;
            }
            case nameof(SettingsStore.FreeMarking):
                OnFreeMarkingChanged();
                break;
            case nameof(SettingsStore.DoubleLetter):
                OnPropertyChanged(nameof(DoubleLetter));
                OnPropertyChanged(nameof(SelectedPreset));
                break;
        }
    }

    // ---- Bảng mã ----

    public IReadOnlyList<CodeTableInfo> Tables => CodeCatalog.Tables;

    public CodeTableInfo SelectedTable
    {
        get => CodeCatalog.Find(_store.UsedCode);
        set
        {
            // Raising the change without storing makes the bound control read the getter again and
            // show the stored table.
            if (value is null || !value.Supported)
            {
                OnPropertyChanged(nameof(SelectedTable));   // trả lại lựa chọn cũ
                return;
            }

            _store.SetUsedCode(value.Section);
        }
    }

    public string PreviewFontName => CodeCatalog.PreviewFont(SelectedTable, _ini);
    public FontFamily PreviewFont => new(PreviewFontName);
    public string PreviewLabel => "Xem trước · phông " + PreviewFontName;

    public string PreviewText => CodeCatalog.PreviewText(PreviewSample, SelectedTable, _ini) ?? PreviewSample;

    /// <summary>Phông không có trên máy thì phần xem trước sẽ không hiển thị đúng; nhắc người dùng cài trước.</summary>
    public bool FontMissing => !CodeCatalog.IsFontInstalled(PreviewFontName);

    public string FontMissingText => PreviewFontName.StartsWith("ZALNOVIO", StringComparison.OrdinalIgnoreCase)
        ? "Chưa cài phông ZALNOVIO"
        : $"Chưa cài phông {PreviewFontName}";

    private void OnPreviewChanged()
    {
        foreach (var name in new[] { nameof(PreviewFontName), nameof(PreviewFont), nameof(PreviewLabel),
            nameof(PreviewText), nameof(FontMissing), nameof(FontMissingText) })
        {
            OnPropertyChanged(name);
        }
    }

    // ---- Cách đánh ----

    public KeyPreset SelectedPreset
    {
        get
        {
            // Detect gets the ten tile keys, not the stored set, so the preset reflects unapplied
            // edits.
            var detected = _customChosen
                ? KeyPreset.Custom
                : SettingsStore.Detect(_store.ActiveKeySet, [.. Tiles.Select(t => t.Key), Escape.Key], _store.DoubleLetter);
            // Với Telex hai ô â và đ chính là a và d (aa, dd), nên đã đúng là Telex thì hiện hint đó.
            var telex = detected == KeyPreset.Telex;
            Tiles[5].Hint = telex || Tiles[5].Key == SettingsStore.SameVowelKey ? "aa" : "";   // â
            Tiles[8].Hint = telex ? "dd" : "";                           // đ
            return detected;
        }
        set
        {
            // Picking the current preset again takes no snapshot and shows no status.
            if (value == SelectedPreset) return;

            // The snapshot is taken before ApplyIfPending, so undo also reverts the pending keys
            // applied here.
            var before = _store.Snapshot();
            // Chuyển sang F1–F9 hoặc Tùy chỉnh thì áp dụng trước các phím đang chờ.
            if (value is KeyPreset.Function or KeyPreset.Custom)
                ApplyIfPending();
            // For other presets, unapplied edits are dropped and ApplyPreset replaces the tiles.
            _pending = false;

            _customChosen = value == KeyPreset.Custom;
            _store.ApplyPreset(value);
            OnPropertyChanged(nameof(SelectedPreset));

            var label = Presets.First(p => p.Value == value).Label;
            _main.ShowStatus("Cách đánh: " + label, StatusKind.Success, "Hoàn tác", () =>
            {
                // Undo clears the Custom flag so the getter detects the preset from the restored
                // keys.
                _customChosen = false;
                _store.Restore(before);
            });
        }
    }

    // ---- Dấu & các thao tác đặc biệt ----

    /// <summary>Chín ô dấu: ký tự mẫu và tên dấu.</summary>
    private static readonly (string Letter, string Name)[] Marks =
    [
        ("á", "Sắc"), ("à", "Huyền"), ("ả", "Hỏi"), ("ã", "Ngã"), ("ạ", "Nặng"),
        ("â", "Mũ"), ("ơ", "Móc"), ("ă", "Trăng"), ("đ", "Gạch")
    ];
    // ---- Phím và phép gõ ----

    public IReadOnlyList<KeyTileViewModel> Tiles { get; }
    public KeyTileViewModel Escape { get; }

    public string ConflictMessage
    {
        get => _conflictMessage;
        private set => Set(ref _conflictMessage, value);
    }

    private void LoadKeys()
    {
        _loading = true;
        var keys = _store.GetKeySet(_store.ActiveKeySet);
        for (var i = 0; i < Tiles.Count; i++)
            Tiles[i].Load(keys[i]);
        Escape.Load(keys[9]);
        _loading = false;
        _pending = false;
        // Runs after every load so the message matches the keys just loaded.
        CheckConflicts();
    }

    private void OnKeysEdited()
    {
        if (_loading) return;

        CheckConflicts();

        // Thử phím xong lại bấm đúng tổ hợp cũ thì không tính là chờ áp dụng nữa.
        var edited = Tiles.Select(t => t.Key).Append(Escape.Key);
        // For example, Sắc changed from s to q and then back to s gives equal sequences, so
        // nothing is pending.
        _pending = !edited.SequenceEqual(_store.GetKeySet(_store.ActiveKeySet));
        OnPropertyChanged(nameof(SelectedPreset));
        CommandManager.InvalidateRequerySuggested();
    }

    private void Apply()
    {
        // Checked again so a conflicting set is never written, whichever caller reaches here.
        if (!_pending || !CheckConflicts()) return;

        _pending = false;
        _store.SetKeySet(_store.ActiveKeySet, [.. Tiles.Select(t => t.Key), Escape.Key]);
        CommandManager.InvalidateRequerySuggested();
        _main.ShowStatus("Đã áp dụng phím gõ dấu", StatusKind.Success);
    }

    /// <summary>Áp dụng các phím đang chờ nếu không có xung đột, vd khi rời trang.</summary>
    public void ApplyIfPending()
    {
        if (_pending && ConflictMessage.Length == 0)
            Apply();
    }

    /// <summary>
    /// Đánh dấu các ô dùng trùng phím, trừ cặp ơ và ă dùng chung một phím. Trả về true khi không có xung đột.
    /// </summary>
    private bool CheckConflicts()
    {
        var all = Tiles.Append(Escape).ToList();
        foreach (var t in all)
            t.Conflict = false;

        var message = "";
        KeyTileViewModel[] shared = [Tiles[6], Tiles[7]];   // ơ & ă

        // Key 0 is skipped, so tiles with key 0 never clash. Only a group of exactly ơ and ă is
        // exempt; a third tile on that key flags all three.
        foreach (var group in all.Where(t => t.Key != 0)
            .GroupBy(t => t.Key).Where(g => g.Count() > 1 && !g.ToHashSet().SetEquals(shared)))
        {
            foreach (var tile in group) tile.Conflict = true;
            // Every clashing tile is flagged, but only the first clashing group is named in the
            // message.
            if (message.Length == 0)
            {
                var first = group.First();
                var used = ReferenceEquals(first, Escape) ? "nút thoát" : "dấu " + first.Name;
                message = $"Phím “{KeyCaptureBox.Display(first.Key)}” đã dùng cho {used}";
            }
        }

        ConflictMessage = message;
        return message.Length == 0;
    }

    // ---- Hai cờ phép gõ ----

    public bool DoubleLetter
    {
        get => _store.DoubleLetter;
        set => _store.DoubleLetter = value;
    }

    /// <summary>
    /// Luôn bật khi phím dấu là chữ cái, luôn tắt khi phím dấu là dấu câu; chỉ đổi được ngoài hai trường hợp đó.
    /// </summary>
    public bool FreeMarking
    {
        // && binds tighter: letter keys force true; otherwise the stored flag applies unless
        // punctuation keys force false.
        get => _store.TonesOnLetters || _store.FreeMarking && !_store.TonesOnPunctuation;
        set
        {
            // When the value is forced, the setting is ignored and the store stays unchanged.
            if (FreeMarkingEditable)
                _store.FreeMarking = value;
        }
    }

    public bool FreeMarkingEditable => !_store.TonesOnLetters && !_store.TonesOnPunctuation;

    public string FreeMarkingDescription =>
        _store.TonesOnLetters
            ? "Luôn bật khi phím dấu thanh là chữ cái (Telex)"
            : _store.TonesOnPunctuation
                ? "Không dùng được khi . hoặc ? là phím dấu (VIQR)"
                : "Gõ dấu ở cuối từ, dấu tự đặt đúng chỗ, ví dụ hoan + sắc → hoán";

    private void OnFreeMarkingChanged()
    {
        foreach (var name in new[] { nameof(FreeMarking), nameof(FreeMarkingEditable), nameof(FreeMarkingDescription) })
            OnPropertyChanged(name);
    }

    // ---- Khôi phục mặc định ----

    private void Reset()
    {
        var before = _store.Snapshot();
        _pending = false;
        _store.ResetKeys();
        _main.ShowStatus("Đã khôi phục mặc định", StatusKind.Success, "Hoàn tác", () => _store.Restore(before));
    }
}
