using System.Globalization;
using System.Windows.Data;

namespace TelsaVio.Views;

/// <summary>
/// True when the bound value equals the parameter, so an option that stands for one value is
/// checked while the view model holds it. Nothing goes back: the option's command sets the value.
/// </summary>
public sealed class EqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
