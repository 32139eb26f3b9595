/*
 * A radio button shown as a card with a title and description. The title is mirrored into the
 * automation name. Arrow keys move both focus and the checked state to the next or previous
 * enabled card of the same group in the parent panel.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelsaVio.Controls;

public class OptionCard : RadioButton
{
  public static readonly DependencyProperty TitleProperty =
    DependencyProperty.Register(nameof(Title), typeof(string), typeof(OptionCard),
      new PropertyMetadata("", OnTitleChanged));

  public static readonly DependencyProperty DescriptionProperty =
    DependencyProperty.Register(nameof(Description), typeof(string), typeof(OptionCard),
      new PropertyMetadata(""));

  static OptionCard() =>
    DefaultStyleKeyProperty.OverrideMetadata(typeof(OptionCard),
      new FrameworkPropertyMetadata(typeof(OptionCard)));

  public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
  public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }

  /// <summary>
  /// Change callbacks do not fire for the default, so the automation name is only set once Title is
  /// assigned a value.
  /// </summary>
  private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
    AutomationProperties.SetName(d, (string)e.NewValue);

  protected override void OnKeyDown(KeyEventArgs e)
  {
    var dir = e.Key switch
    {
      Key.Right or Key.Down => 1,
      Key.Left or Key.Up => -1,
      _ => 0
    };
    // Arrows are handled here only when the card sits directly in a Panel; otherwise, and for
    // every other key, the base RadioButton acts.
    if (dir != 0 && Parent is Panel parent)
    {
      // Disabled cards and other groups are skipped. For cards A, B (disabled), C, the row is [A,
      // C], so Right from A goes to index 0 + 1 = 1, which is C.
      var row = parent.Children.OfType<OptionCard>()
        .Where(o => o.IsEnabled && o.GroupName == GroupName).ToList();
      var next = row.IndexOf(this) + dir;
      // At either end the move is dropped but the key is still marked handled, so selection does
      // not wrap.
      if (next >= 0 && next < row.Count)
      {
        row[next].Focus();
        // OnClick checks the card as a click would, so selection follows focus.
        row[next].OnClick();
      }
      e.Handled = true;
      return;
    }
    base.OnKeyDown(e);
  }
}
