using System.Windows;
using System.Windows.Controls;
using TelsaVio.ViewModels;

namespace TelsaVio.Views;

/// <summary>Code-behind for KyThuatView.xaml: the tone keys are applied on leaving the page.</summary>
public partial class KyThuatView : System.Windows.Controls.UserControl
{
    public KyThuatView()
    {
        InitializeComponent();
        // Tone keys edited but not applied are applied when the page unloads, for example on
        // switching pages.
        Unloaded += (_, _) => (DataContext as KyThuatViewModel)?.ApplyIfPending();
    }
}
