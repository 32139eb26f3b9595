/*
 * A toggle button laid out as a row with a title and description. The title is mirrored into the
 * automation name, and Space toggles it directly on key down.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TelsaVio.Controls;

public class SwitchRow : ToggleButton
{
  public static readonly DependencyProperty TitleProperty =
    DependencyProperty.Register(nameof(Title), typeof(string), typeof(SwitchRow),
      new PropertyMetadata("", OnTitleChanged));

  public static readonly DependencyProperty DescriptionProperty =
    DependencyProperty.Register(nameof(Description), typeof(string), typeof(SwitchRow),
      new PropertyMetadata(""));

  static SwitchRow() =>
    DefaultStyleKeyProperty.OverrideMetadata(typeof(SwitchRow),
      new FrameworkPropertyMetadata(typeof(SwitchRow)));

  public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
  public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }

  /// <summary>
  /// Fires only on change, so the empty default sets no automation name until Title is assigned.
  /// </summary>
  private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
    AutomationProperties.SetName(d, (string)e.NewValue);

  protected override void OnKeyDown(KeyEventArgs e)
  {
    // Space is taken over here so one press toggles once, at key down. All other keys fall through
    // to the base ToggleButton.
    if (e.Key == Key.Space)
    {
      OnClick(); // flips IsChecked exactly as a mouse click does
      // Marking it handled keeps the base class from acting on the same Space press as well.
      e.Handled = true;
      return;
    }
    base.OnKeyDown(e);
  }
}
