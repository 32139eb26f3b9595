namespace TelsaVio.Views;

/// <summary>Biên soạn: version, team and links.</summary>
public partial class BienSoanView : System.Windows.Controls.UserControl
{
    public BienSoanView() => InitializeComponent();
}
