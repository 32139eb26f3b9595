using System.Text;
using System.Windows;
using TelsaVio.Services;
using TelsaVio.ViewModels;
using TelsaVio.Views;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace TelsaVio;

/// <summary>
/// The start: imports an older setup on first run, then builds the settings store, the view
/// models and the window. With <c>--read-only</c> nothing is imported or written.
/// </summary>
public partial class App : Application
{
    public const string ReadOnlySwitch = "--read-only";

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Code page 1252 is used by the INI, the key codes and the converter.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var readOnly = e.Args.Any(a => string.Equals(a, ReadOnlySwitch, StringComparison.OrdinalIgnoreCase));
        if (!readOnly)
            ConfigImporter.ImportIfNeeded(AppPaths.ConfigDir);

        var store = new SettingsStore(AppPaths.ConfigDir, readOnly);
        var main = new MainViewModel(store);
        var window = new MainWindow(main, new()
        {
            [AppPage.DieuChinh] = new DieuChinhView { DataContext = new DieuChinhViewModel(main, readOnly) },
            [AppPage.HoanChuyen] = new HoanChuyenView { DataContext = new HoanChuyenViewModel(main, readOnly) },
            [AppPage.TocKy] = new TocKyView { DataContext = new TocKyViewModel(main, readOnly) },
            [AppPage.PhienAm] = new PhienAmView { DataContext = new PhienAmViewModel(main, readOnly) },
            [AppPage.KyThuat] = new KyThuatView { DataContext = new KyThuatViewModel(main) },
            [AppPage.BienSoan] = new BienSoanView { DataContext = new BienSoanViewModel() },
        });
        ShowImport(store.Ini, main, readOnly);
        window.Show();
    }

    /// <summary>Once after an import, says where the setup came from and how many keys were replaced.</summary>
    private static void ShowImport(IniFile ini, MainViewModel main, bool readOnly)
    {
        if (ini.Get(AppPaths.Section5, ConfigImporter.KeyImportShown) != "0")
            return;
        var from = ini.Get(AppPaths.Section5, ConfigImporter.KeyImportedFrom);
        if (from.Length > 0)
            main.ShowStatus($"Đã chép thiết lập cũ từ “{from}”, thay {ini.GetInt(AppPaths.Section5, ConfigImporter.KeyFixedKeys, 0)} phím không gõ được",
                StatusKind.Success);
        if (!readOnly)
            ini.Set(AppPaths.Section5, ConfigImporter.KeyImportShown, "1");
    }
}
