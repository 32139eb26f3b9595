using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelsaVio.Services;

namespace TelsaVio.Controls;

/// <summary>
/// Captures a single keystroke: a printable character as its Windows-1252 code,
/// F1–F16 as 2560 + virtual key so F4 (=115) stays distinct from "s" (=115).
/// The caret and context menu are removed so nothing can edit the displayed character.
/// </summary>
public class KeyCaptureBox : TextBox
{
    /// <summary>
    /// Values below 2560 are single Windows-1252 bytes. F4 (virtual key 115) is stored as 2675, and
    /// Display turns 2675 &amp; 0xFF = 115, minus 111, back into "F4".
    /// </summary>
    private const ushort FunctionBase = 2560;
    /// <summary>
    /// Displayed as blank, like 0.
    /// </summary>
    private const ushort SameVowel = SettingsStore.SameVowelKey;
    private const string Listening = "…";

    public static readonly DependencyProperty KeyValueProperty =
        DependencyProperty.Register(nameof(KeyValue), typeof(ushort), typeof(KeyCaptureBox),
            new FrameworkPropertyMetadata((ushort)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnKeyValueChanged));

    static KeyCaptureBox() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyCaptureBox), new FrameworkPropertyMetadata(typeof(KeyCaptureBox)));

    public KeyCaptureBox()
    {
        // Text is only ever set from code. Keystrokes are turned into KeyValue instead.
        IsReadOnly = true;
        IsReadOnlyCaretVisible = false;
        IsUndoEnabled = false;
        ContextMenu = null;
    }

    public ushort KeyValue
    {
        get => (ushort)GetValue(KeyValueProperty);
        set => SetValue(KeyValueProperty, value);
    }

    /// <summary>Shows a character literally (1252), F1–F16 for the function keys.</summary>
    public static string Display(ushort value) => value switch
    {
        0 or SameVowel => "",
        < FunctionBase => Encoding.GetEncoding(1252).GetString([(byte)value]),
        _ => "F" + ((value & 0xFF) - 0x6F)
    };

    private static void OnKeyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (KeyCaptureBox)d;
        // Leave the listening marker alone while the box is capturing.
        if (!box.IsKeyboardFocused) box.Text = Display((ushort)e.NewValue);
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        Text = Listening;
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        Text = Display(KeyValue);
    }

    // ESC/TAB/Enter pass through for navigation; other Ctrl shortcuts
    // (without Alt) are consumed so they cannot edit the box.
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // With Alt held, or for F10, WPF reports Key.System and the real key is in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key is Key.Back or Key.Delete)
        {
            // Backspace and Delete clear the value to 0, which never advances focus.
            Commit(0);
            e.Handled = true;
        }
        else if (key >= Key.F1 && key <= Key.F16)
        {
            Commit((ushort)(FunctionBase + KeyInterop.VirtualKeyFromKey(key)));
            e.Handled = true;
        }
        else if (key is not (Key.Escape or Key.Tab or Key.Enter) &&
                 Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
        {
            e.Handled = true;
        }
        // The base still runs for handled keys. Setting Handled only stops the TextBox from acting
        // on them.
        base.OnPreviewKeyDown(e);
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        // Always handled, so the TextBox never inserts the typed text itself.
        e.Handled = true;
        // Multi-character compositions, including surrogate pairs, are dropped.
        if (e.Text.Length != 1) return;

        // Store the character's Windows-1252 code, refusing anything the code
        // page can't represent instead of silently storing '?' (63).
        var encoding = Encoding.GetEncoding(1252, EncoderFallback.ExceptionFallback, DecoderFallback.ReplacementFallback);
        try
        {
            var bytes = encoding.GetBytes(e.Text);
            // Codes 32 and below (space and control characters) are not stored.
            if (bytes.Length == 1 && bytes[0] > 32) Commit(bytes[0]);
        }
        catch (EncoderFallbackException) { }
    }

    private void Commit(ushort value)
    {
        KeyValue = value;
        Text = Display(value);
        // Posted at Input priority so focus moves only after the current key event finishes.
        if (value != 0 && AdvanceOnCapture)
            _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, FocusNextInList);
    }

    /// <summary>Advance to the next box in document order inside the enclosing list after a capture.</summary>
    public bool AdvanceOnCapture { get; set; }

    /// <summary>Focus the next KeyCaptureBox inside the same ItemsControl.</summary>
    private void FocusNextInList()
    {
        // The enclosing list bounds the walk.
        DependencyObject? p = this;
        // Walks up to the nearest ItemsControl. With none there is no advance.
        for (; p != null && p is not ItemsControl; p = VisualTreeHelper.GetParent(p)) { }
        if (p == null) return;
        var boxes = new List<KeyCaptureBox>();
        Collect(p, boxes);
        // Boxes are in depth-first visual order. After the last box focus stays put.
        var i = boxes.IndexOf(this);
        if (i >= 0 && i + 1 < boxes.Count) boxes[i + 1].Focus();
    }

    private static void Collect(DependencyObject parent, List<KeyCaptureBox> boxes)
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            // Does not look inside a KeyCaptureBox for nested boxes.
            if (child is KeyCaptureBox kcb) boxes.Add(kcb);
            else Collect(child, boxes);
        }
    }
}
