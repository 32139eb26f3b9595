using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using TelsaVio.Services;
using TelsaVio.ViewModels;

namespace TelsaVio.Views;

/// <summary>Code-behind for TocKyView.xaml: file dialogs and row feedback.</summary>
public partial class TocKyView : System.Windows.Controls.UserControl
{
    public TocKyView()
    {
        InitializeComponent();
        // Moves the EntryAdded subscription to the new view model, so an old view model no longer
        // calls this view.
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is TocKyViewModel old) old.EntryAdded -= OnEntryAdded;
            if (e.NewValue is TocKyViewModel fresh) fresh.EntryAdded += OnEntryAdded;
        };
        IsKeyboardFocusWithinChanged += (_, e) => SuspendTocKy((bool)e.NewValue);     // editing here — no shorthand expansions
    }

    // While keyboard focus is inside this panel, the host window carries this property so that
    // shorthand expansion stays off there.
    private const string NoTocKyProp = "VelsaRen.NoTocKy";
    [DllImport("user32", CharSet = CharSet.Unicode)]
    private static extern bool SetPropW(nint hwnd, string name, nint data);
    [DllImport("user32", CharSet = CharSet.Unicode)]
    private static extern nint RemovePropW(nint hwnd, string name);

    private void SuspendTocKy(bool on)
    {
        // Before the panel sits in a window there is no HwndSource, and the property is not
        // touched. It is set on the whole host window's handle, not only on this panel.
        if (PresentationSource.FromVisual(this) is not HwndSource source) return;
        if (on) SetPropW(source.Handle, NoTocKyProp, 1);
        else RemovePropW(source.Handle, NoTocKyProp);
    }

    private TocKyViewModel Vm => (TocKyViewModel)DataContext;

    // Focus the abbreviation box, scroll to the new row and briefly tint it.
    private void OnEntryAdded(TocKyEntry entry)
    {
        AbbrBox.Focus();
        Table.ScrollIntoView(entry);
        // Tint the new row with the accent colour, then fade it back to transparent
        // (or hold and clear for reduced motion).
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            // Runs at Loaded priority so ScrollIntoView has had a chance to generate the row. If
            // the row still has no container, for example because it is virtualized, it gets no
            // tint.
            if (Table.ItemContainerGenerator.ContainerFromItem(entry) is not ListBoxItem row) return;
            // FindResource throws if either resource is missing.
            var duration = (Duration)FindResource("Anim.RowHighlight");
            var tintColor = (Color)FindResource("Color.Accent.Soft");
            // A fresh brush per add so it can be animated; ClearValue restores the row's default background.
            var tintBrush = new SolidColorBrush(tintColor);
            row.Background = tintBrush;

            // A zero highlight duration counts as reduced motion.
            if (duration.TimeSpan == TimeSpan.Zero)
            {
                // Reduced motion: keep the tint for a short, predictable hold (1200 ms), then clear.
                var hold = new DispatcherTimer { Interval = RowHighlightHold };
                // The timer stops itself, so it fires once.
                hold.Tick += (_, _) => { hold.Stop(); row.ClearValue(System.Windows.Controls.Control.BackgroundProperty); };
                hold.Start();
            }
            else
            {
                // Animate the color down to transparent over the configured duration.
                var anim = new ColorAnimation(tintColor, Colors.Transparent, duration);
                // Clearing the local value lets the row's style background, such as hover or
                // selection, apply again.
                anim.Completed += (_, _) => row.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
                tintBrush.BeginAnimation(SolidColorBrush.ColorProperty, anim);
            }
        });
    }

    /// <summary>
    /// 1.2 s is the 1200 ms hold.
    /// </summary>
    private static readonly TimeSpan RowHighlightHold = TimeSpan.FromSeconds(1.2);

    // --- paste / export / import ---------------------------------------------
    private void OnPaste(object sender, RoutedEventArgs e)
    {
        // An empty clipboard and non-text content both end in the same error.
        string text = Clipboard.ContainsText() ? Clipboard.GetText() : "";
        if (text.Length == 0)
        {
            Vm.Main.ShowStatus("Bộ nhớ tạm không có văn bản", StatusKind.Error);
            return;
        }
        Vm.Merge(TocKyFile.Parse(text, false), "dán");
    }

    private void OnExport(object sender, RoutedEventArgs e)
    {
        var dlg = new SaveFileDialog
        {
            FileName = "VPSTOCKY",
            Filter = "Tốc ký VelsaRen (*.DAT)|*.DAT|Văn bản UTF-8 (*.txt)|*.txt",
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        try
        {
            // The status count comes from this same list, so it matches the rows written.
            var all = Vm.SortedItems.ToList();
            // FilterIndex is 1-based: 2 is the .txt entry, and any other value writes .DAT.
            if (dlg.FilterIndex == 2) TocKyFile.ExportText(dlg.FileName, all);   // UTF-8 text
            else if (TocKyFile.Save(dlg.FileName, all) is var blocked and not '\0')  // .DAT shorthand file
            {
                Vm.Main.ShowStatus($"Không lưu được: tốc ký không ghi được ký tự “{blocked}”", StatusKind.Error);
                return;
            }
            Vm.Main.ShowStatus($"Đã lưu trữ {all.Count} mục", StatusKind.Success, "Mở thư mục",
                () => ShellLauncher.Open(Path.GetDirectoryName(dlg.FileName)!));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { Vm.Main.ShowStatus($"Không ghi được hồ sơ “{Path.GetFileName(dlg.FileName)}”", StatusKind.Error); }
    }

    // Pick a .DAT or text file and merge its rows with the current ones.
    private void OnImport(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog { Filter = "Tốc ký (*.DAT;*.txt)|*.DAT;*.txt|Tất cả (*.*)|*.*" };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        // Only I/O and access errors become a status message. Other exceptions propagate.
        try { Vm.Merge(TocKyFile.Load(dlg.FileName), "nhập"); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { Vm.Main.ShowStatus($"Không đọc được hồ sơ “{Path.GetFileName(dlg.FileName)}”", StatusKind.Error); }
    }
}
