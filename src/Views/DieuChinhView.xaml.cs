namespace TelsaVio.Views;

/// <summary>Điều chỉnh: typing method, the switches and a box to try them.</summary>
public partial class DieuChinhView : System.Windows.Controls.UserControl
{
    public DieuChinhView() => InitializeComponent();
}
