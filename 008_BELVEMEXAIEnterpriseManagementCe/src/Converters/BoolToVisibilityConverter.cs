/*
 * Maps a bool to Visible or Collapsed and back. The Invert parameter flips the result in both
 * directions, so a two-way binding round-trips.
 */
using System.Windows;
using System.Windows.Data;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Converters;

/// <summary>bool → Visibility; پارامتر «Invert» عکس می\u200Cکند.</summary>

[ValueConversion(typeof(bool), typeof(Visibility))]
public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Null or non-bool input collapses the element instead of throwing.
        if (value is not bool b) return Visibility.Collapsed;
        if (parameter is string p && p.Equals("Invert", StringComparison.OrdinalIgnoreCase)) b = !b;
        return b ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Hidden and Collapsed both read back as false, or as true under Invert.
        if (value is not Visibility v) return false;
        bool visible = v == Visibility.Visible;
        return parameter is string p && p.Equals("Invert", StringComparison.OrdinalIgnoreCase) ? !visible : visible;
    }
}
