/*
 * A radio button whose extra IconData property holds a Geometry for its default style to show.
 * Checking and grouping come unchanged from RadioButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaVio.Controls;

public class NavItem : RadioButton
{
  public static readonly DependencyProperty IconDataProperty =
    DependencyProperty.Register(nameof(IconData), typeof(Geometry), typeof(NavItem));

  static NavItem() =>
    DefaultStyleKeyProperty.OverrideMetadata(typeof(NavItem),
      new FrameworkPropertyMetadata(typeof(NavItem)));

  public Geometry? IconData { get => (Geometry?)GetValue(IconDataProperty); set => SetValue(IconDataProperty, value); }
}
