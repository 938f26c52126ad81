/*
 * Turns a bool into a grid track size: true gives one star so the row or column fills its share,
 * and false gives zero so it folds away. The string parameter Invert flips the flag first.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Converters;

[ValueConversion(typeof(bool), typeof(GridLength))]
public sealed class BoolToGridLengthConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null and any non-bool value count as false.
        var shown = value is bool b && b;
        if (string.Equals(parameter as string, "Invert", StringComparison.OrdinalIgnoreCase))
            shown = !shown;
        return shown ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException("BoolToGridLengthConverter یک\u200Cطرفه است.");
}
