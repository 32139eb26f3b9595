/*
 * Registers attached properties for placeholder text, error text, an icon geometry, a busy flag
 * with its caption and a focus-on-show flag, each with static get and set accessors. All but
 * FocusOnShow only store values. When FocusOnShow is set to true on a UIElement, it hooks that
 * element's IsVisibleChanged, so every later transition to visible queues a focus request.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TelsaVio.Controls;

/// <summary>
/// Attached properties read by the shared field templates: a placeholder for an
/// empty box, its error text, an icon, a busy overlay and focus-on-show.
/// </summary>
public static class Field
{
    /// <summary>
    /// Placeholder and Error default to an empty string rather than null, so readers get a string
    /// even when nothing was set.
    /// </summary>
    public static readonly DependencyProperty PlaceholderProperty =
        DependencyProperty.RegisterAttached("Placeholder", typeof(string), typeof(Field), new(""));

    public static readonly DependencyProperty ErrorProperty =
        DependencyProperty.RegisterAttached("Error", typeof(string), typeof(Field), new(""));

    /// <summary>Icon glyph shown with the control.</summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.RegisterAttached("Icon", typeof(Geometry), typeof(Field));

    /// <summary>True while a control is committing a change, which overlays it.</summary>
    public static readonly DependencyProperty IsBusyProperty =
        DependencyProperty.RegisterAttached("IsBusy", typeof(bool), typeof(Field), new(false));

    /// <summary>
    /// The busy caption has a non-empty default, so an overlay shows text even when BusyText is
    /// never set.
    /// </summary>
    public static readonly DependencyProperty BusyTextProperty =
        DependencyProperty.RegisterAttached("BusyText", typeof(string), typeof(Field), new("Đang chuyển…"));

    public static readonly DependencyProperty FocusOnShowProperty =
        DependencyProperty.RegisterAttached("FocusOnShow", typeof(bool), typeof(Field), new(false, OnFocusOnShowChanged));

    public static bool GetFocusOnShow(DependencyObject o) => (bool)o.GetValue(FocusOnShowProperty);
    public static void SetFocusOnShow(DependencyObject o, bool v) => o.SetValue(FocusOnShowProperty, v);

    private static void OnFocusOnShowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Non-UIElements and a change to false return here, so only a switch to true attaches the
        // handler.
        if (d is not UIElement el || e.NewValue is not true) return;
        el.IsVisibleChanged += (_, ve) =>
        {
            // Only the transition to visible acts; hiding the element does nothing.
            if (ve.NewValue is bool b && b)
            {
                // Focus after the layout pass so FocusManager/IsVisible are settled.
                _ = el.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    // The result of Focus is discarded, and a TextBox also gets its whole text
                    // selected, so typing replaces the current value.
                    _ = el.Focus();
                    if (el is System.Windows.Controls.TextBox tb)
                        tb.SelectAll();
                }));
            }
        };
    }

    public static string GetPlaceholder(DependencyObject o) => (string)o.GetValue(PlaceholderProperty);
    public static void SetPlaceholder(DependencyObject o, string v) => o.SetValue(PlaceholderProperty, v);

    public static string GetError(DependencyObject o) => (string)o.GetValue(ErrorProperty);
    public static void SetError(DependencyObject o, string v) => o.SetValue(ErrorProperty, v);

    public static Geometry GetIcon(DependencyObject o) => (Geometry)o.GetValue(IconProperty);
    public static void SetIcon(DependencyObject o, Geometry v) => o.SetValue(IconProperty, v);

    public static bool GetIsBusy(DependencyObject o) => (bool)o.GetValue(IsBusyProperty);
    public static void SetIsBusy(DependencyObject o, bool v) => o.SetValue(IsBusyProperty, v);

    public static string GetBusyText(DependencyObject o) => (string)o.GetValue(BusyTextProperty);
    public static void SetBusyText(DependencyObject o, string v) => o.SetValue(BusyTextProperty, v);
}
