/*
 * Exposes typing settings for binding: the method and the spelling-beep, hint-dictionary and
 * abbreviation toggles pass straight through to the shared SettingsStore, and store change events
 * are relayed as this model's own notifications. Autoload is the exception: it is kept in a local
 * field seeded from Autostart at construction, and changes are pushed back to Autostart unless the
 * model is read-only.
 */
using System.Windows.Input;
using TelsaVio.Services;

namespace TelsaVio.ViewModels;

public sealed class DieuChinhViewModel : ObservableObject
{
    private readonly MainViewModel _main;
    private readonly SettingsStore _store;
    private readonly bool _readOnly;
    private bool _autoload;

    public DieuChinhViewModel(MainViewModel main, bool readOnly)
    {
        _main = main;
        _store = main.Store;
        _readOnly = readOnly;
        _autoload = TelsaVio.Services.Autostart.IsEnabled();
        _store.PropertyChanged += OnStoreChanged;
        // TryPlaceholder reads IsVietnamese from the main model, so its text is re-announced
        // whenever that flag changes.
        _main.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(MainViewModel.IsVietnamese)) OnPropertyChanged(nameof(TryPlaceholder)); };
        SelectMethodCommand = new RelayCommand(p => { if (p is TypingMethod m) Method = m; });
        OpenTocKyCommand = new RelayCommand(() => _main.CurrentPage = AppPage.TocKy);
    }

    public ICommand SelectMethodCommand { get; }
    public ICommand OpenTocKyCommand { get; }

    /// <summary>Giao diện đọc thẳng từ store, mọi thay đổi tự phản ánh.</summary>
    private void OnStoreChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // A change to either the method or the Vietnamese flag re-announces Method; store
            // properties not listed here raise nothing.
            case nameof(SettingsStore.Method) or nameof(SettingsStore.Vietnamese):
                OnPropertyChanged(nameof(Method));
                break;
            case nameof(SettingsStore.TocKy):
                OnPropertyChanged(nameof(TocKy));
                break;
            case nameof(SettingsStore.ChinhTa):
                OnPropertyChanged(nameof(ChinhTa));
                break;
            case nameof(SettingsStore.HoiNga):
                OnPropertyChanged(nameof(TuDien));
                break;
        }
    }

    public TypingMethod Method { get => _store.Method; set => _store.Method = value; }

    public string ChinhTaDescription => "Báo tiếng bíp khi gõ sai chính tả";
    public string TuDienDescription => "Hiện ví dụ dấu hỏi/ngã, s/x, c/t khi gõ";
    public string TocKyDescription => "Tự mở rộng các từ viết tắt";
    public bool ChinhTa { get => _store.ChinhTa; set => _store.ChinhTa = value; }

    public bool TuDien { get => _store.HoiNga; set => _store.HoiNga = value; }
    public bool TocKy { get => _store.TocKy; set => _store.TocKy = value; }

    public bool Autoload
    {
        get => _autoload;
        set
        {
            if (_autoload == value) return;
            // In read-only mode Autostart is not called, and the new value is only kept locally.
            // When SetEnabled returns false, the field keeps its old value, and the bare
            // notification makes bound controls read that value back, undoing the toggle.
            if (!_readOnly && !TelsaVio.Services.Autostart.SetEnabled(value))
            {
                _main.ShowStatus("Không tìm thấy Velsaren5.exe", StatusKind.Error);
                OnPropertyChanged();
                return;
            }
            Set(ref _autoload, value);
        }
    }

    public string TryPlaceholder => _main.IsVietnamese ? "Gõ thử tại đây để kiểm tra cách đánh…" : "Đang tắt gõ tiếng Việt";
}
