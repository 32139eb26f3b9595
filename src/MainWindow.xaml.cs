using System.Windows;
using System.Windows.Input;
using TelsaVio.Services;
using TelsaVio.ViewModels;

namespace TelsaVio;

/// <summary>
/// The window: header, page list, the page area and the status strip. Each page is one view kept
/// for the whole session; switching replaces the page area's content, so the views' Loaded and
/// Unloaded run.
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainViewModel _main;
    private readonly Dictionary<AppPage, FrameworkElement> _pages;

    public MainWindow(MainViewModel main, Dictionary<AppPage, FrameworkElement> pages)
    {
        InitializeComponent();
        DataContext = _main = main;
        _pages = pages;
        main.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(MainViewModel.CurrentPage)) ShowPage(); };
        // The engine may have changed VELSAREN.DAU while the window was in the background.
        Activated += (_, _) => main.Store.Reload();
        ShowPage();
    }

    private void ShowPage() => PageHost.Content = _pages[_main.CurrentPage];

    private void OnHelp(object sender, RoutedEventArgs e) => ShellLauncher.OpenHelp();

    private void OnStopEngine(object sender, RoutedEventArgs e)
    {
        if (Velsaren5.IsRunning)
            Velsaren5.Stop();
    }

    private void OnStatusEnter(object sender, MouseEventArgs e) => _main.HoldStatus(true);

    private void OnStatusLeave(object sender, MouseEventArgs e) => _main.HoldStatus(false);
}
