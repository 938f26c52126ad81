/*
 * Scales a fraction by a maximum width given as the converter parameter. For example, 0.25 with
 * parameter "200" yields 50.
 */
using System.Globalization;
using System.Windows.Data;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Converters;

public sealed class FractionToWidthConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var fraction = value switch
        {
            double d  => d,
            float f   => f,
            decimal c => (double)c,
            _         => 0.0,
        };
        // A string parameter is parsed with invariant culture, so "120.5" works under any UI
        // locale. An unparsable or missing parameter gives width 0.
        var ceiling = parameter switch
        {
            string s when double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) => d,
            double d                                                                                    => d,
            _                                                                                           => 0.0,
        };

        if (double.IsNaN(fraction) || double.IsInfinity(fraction)) fraction = 0;
        // Fractions above 1 cap at the full ceiling, negatives give 0, and a negative ceiling
        // counts as 0.
        return Math.Clamp(fraction, 0, 1) * Math.Max(0, ceiling);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException("تبدیل یک\u200Cطرفه است.");
}
