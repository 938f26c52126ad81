/*
 * Negates a bool in both directions. Null or any non-bool input yields false, not true.
 */
using System.Globalization;
using System.Windows.Data;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Converters;

[ValueConversion(typeof(bool), typeof(bool))]
public class InverseBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b && !b;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b && !b;
}
