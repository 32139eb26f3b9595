using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TelsaVio.Controls;

/// <summary>
/// The two-arrow swap button. Each press turns its template's Spin transform a further 180°
/// from the last target, animated over the Anim.Swap duration.
/// </summary>
public class SwapButton : Button
{
  /// <summary>
  /// Only ever grows, so each turn starts from the last target: 0, 180, 360 and on.
  /// </summary>
  private double _target;

  protected override void OnClick()
  {
    // Without a Spin part or with a zero duration, the click still fires, just without the turn.
    if (GetTemplateChild("Spin") is RotateTransform spin
        && FindResource("Anim.Swap") is Duration d && d.TimeSpan > TimeSpan.Zero)
    {
      // Angle differs from target only mid-turn. Example: target 180 while the angle is still 90.
      var reversing = spin.Angle != _target;
      _target += 180;
      // A press during a running turn eases out from where it is; a fresh one eases in and out.
      spin.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(_target, d)
      {
        EasingFunction = new QuadraticEase { EasingMode = reversing ? EasingMode.EaseOut : EasingMode.EaseInOut }
      });
    }
    base.OnClick();
  }
}
