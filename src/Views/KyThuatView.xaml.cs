using System.Windows;
using System.Windows.Controls;
using TelsaVio.ViewModels;

namespace TelsaVio.Views;

/// <summary>Business logic for KyThuatView.xaml: preset hotkey panel.</summary>
public partial class KyThuatView : System.Windows.Controls.UserControl
{
    public KyThuatView()
    {
        InitializeComponent();
        // Any pending preset change is applied when the panel unloads, for example on switching
        // pages.
        Unloaded += (_, _) => (DataContext as KyThuatViewModel)?.ApplyIfPending();
    }
}
