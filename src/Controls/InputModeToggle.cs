using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TelsaVio.Controls;

/// <summary>
/// Two-way switch with its own default style.
/// </summary>
public class InputModeToggle : ToggleButton
{
    /// <summary>
    /// Without this the control takes the ToggleButton style instead of its own default style.
    /// </summary>
    static InputModeToggle() => DefaultStyleKeyProperty.OverrideMetadata(typeof(InputModeToggle), new FrameworkPropertyMetadata(typeof(InputModeToggle)));
}
