/*
 * Stages files for the conversion view model, from drag-and-drop or a multi-select file dialog,
 * and picks the save folder. While dragging, the drop border switches between a normal, accept or
 * reject look based on HoanChuyenViewModel.IsSupported. Dropped or picked paths go to AddFiles,
 * whose bool result decides whether the border returns to normal or stays in the reject look. The
 * DataContext must be a HoanChuyenViewModel, or Vm throws on the cast.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using TelsaVio.ViewModels;

namespace TelsaVio.Views;

/// <summary>Code-behind for HoanChuyenView.xaml: file staging and drag-and-drop.</summary>
public partial class HoanChuyenView : System.Windows.Controls.UserControl
{
    public HoanChuyenView() => InitializeComponent();

    private HoanChuyenViewModel Vm => (HoanChuyenViewModel)DataContext;

    private enum DropState { Normal, Accept, Reject }

    private void SetDropState(DropState state)
    {
        // Only the normal state is dashed; null gives the accept and reject states a solid stroke.
        DropBorder.StrokeDashArray = state == DropState.Normal ? [4, 3] : null;
        DropBorder.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty,
            state switch { DropState.Accept => "Brush.Accent", DropState.Reject => "Brush.Danger", _ => "Brush.Border.Dashed" });
        DropBorder.SetResourceReference(System.Windows.Shapes.Shape.FillProperty,
            state == DropState.Accept ? "Brush.Accent.Soft" : "Brush.Surface.Subtle");
        DropTitle.Text = state switch
        {
            DropState.Accept => "Thả để thêm hồ sơ",
            DropState.Reject => "Định dạng không hỗ trợ",
            _ => "Kéo thả hồ sơ vào đây",
        };
        DropTitle.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty,
            state == DropState.Reject ? "Brush.Danger" : "Brush.Text.Primary");
    }

    /// <summary>
    /// Gives an empty array when the drag carries no file list, such as dragged text, so callers
    /// never see null.
    /// </summary>
    private static string[] DroppedFiles(DragEventArgs e) =>
        e.Data.GetDataPresent(DataFormats.FileDrop)
            ? (string[])e.Data.GetData(DataFormats.FileDrop)!
            : [];

    private void OnDragOver(object sender, DragEventArgs e)
    {
        var files = DroppedFiles(e);
        // One supported path is enough to accept the whole drag, so a supported file dragged with
        // an unsupported one still shows the accept look.
        bool accepts = files.Length > 0 && files.Any(HoanChuyenViewModel.IsSupported);
        e.Effects = accepts ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
        SetDropState(accepts ? DropState.Accept : DropState.Reject);
        // Marking the event handled stops other handlers further along the route from replacing
        // the chosen effect.
        e.Handled = true;
    }

    private void OnDragLeave(object sender, DragEventArgs e) => SetDropState(DropState.Normal);

    private void OnDrop(object sender, DragEventArgs e)
    {
        bool accepted = Vm.AddFiles(DroppedFiles(e));
        // If AddFiles reports nothing added, the reject look stays until the next drag-over or
        // drag-leave.
        SetDropState(accepted ? DropState.Normal : DropState.Reject);
        e.Handled = true;
    }

    private void OnPickFiles(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Multiselect = true,
            Filter = "Văn bản (*.txt;*.htm;*.html;*.rtf;*.csv;*.xml)|*.txt;*.htm;*.html;*.rtf;*.csv;*.xml",
        };
        // ShowDialog returns a nullable bool, and only true means the user confirmed a choice.
        if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            SetDropState(Vm.AddFiles(dialog.FileNames) ? DropState.Normal : DropState.Reject);
    }

    private void OnPickFolder(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = "Chọn thư mục lưu" };
        if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            Vm.SaveFolder = dialog.FolderName;
    }
}
