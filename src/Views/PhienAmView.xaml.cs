/*
 * Connects the dictation panel to a PhienAmViewModel: it is activated on load and deactivated on
 * unload, and the start button toggles dictation for the host window's handle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TelsaVio.ViewModels;

namespace TelsaVio.Views;

/// <summary>Code-behind for the Phiên âm (dictation) panel.</summary>
public partial class PhienAmView : System.Windows.Controls.UserControl
{
    public PhienAmView() => InitializeComponent();

    private PhienAmViewModel? Vm => DataContext as PhienAmViewModel;

    private void OnLoaded(object sender, RoutedEventArgs e) => Vm?.Activate(true);

    private void OnUnloaded(object sender, RoutedEventArgs e) => Vm?.Activate(false);

    private void OnStart(object sender, RoutedEventArgs e)
    {
        // Returns without doing anything if there is no view model or the panel is not hosted in a
        // window, since Toggle needs that window's handle.
        if (Vm is null || Window.GetWindow(this) is not { } window) return;
        DictationField.Focus();
        DictationField.CaretIndex = DictationField.Text.Length;   // park the caret at the end of the text
        Vm.Toggle(new WindowInteropHelper(window).Handle);
    }
}
