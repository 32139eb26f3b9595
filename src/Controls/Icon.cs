/*
 * A control that draws nothing itself and only carries a Geometry and a stroke width for its
 * default style to render. It stays out of the focus order and out of the automation tree.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaVio.Controls;

public class Icon : Control
{
  public static readonly DependencyProperty DataProperty =
    DependencyProperty.Register(nameof(Data), typeof(Geometry), typeof(Icon));

  /// <summary>
  /// Defaults to 1.8 when neither a style nor a local value sets it.
  /// </summary>
  public static readonly DependencyProperty StrokeWidthProperty =
    DependencyProperty.Register(nameof(StrokeWidth), typeof(double), typeof(Icon),
      new PropertyMetadata(1.8));

  static Icon()
  {
    DefaultStyleKeyProperty.OverrideMetadata(typeof(Icon),
      new FrameworkPropertyMetadata(typeof(Icon)));
    // Focusable and IsTabStop default to false, so clicks and Tab never land focus on an icon.
    FocusableProperty.OverrideMetadata(typeof(Icon), new FrameworkPropertyMetadata(false));
    IsTabStopProperty.OverrideMetadata(typeof(Icon), new FrameworkPropertyMetadata(false));
  }

  public Geometry? Data { get => (Geometry?)GetValue(DataProperty); set => SetValue(DataProperty, value); }
  public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }

  /// <summary>
  /// With no peer, the icon does not appear in the automation tree at all.
  /// </summary>
  protected override AutomationPeer? OnCreateAutomationPeer() => null;
}
