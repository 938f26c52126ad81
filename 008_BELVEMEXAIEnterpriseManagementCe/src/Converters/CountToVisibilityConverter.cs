/*
 * Shows an element while a bound integer count is above zero. Converting back yields 1 for Visible
 * and 0 otherwise.
 */
using System.Windows;
using System.Windows.Data;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Converters;

[ValueConversion(typeof(int), typeof(Visibility))]
public class CountToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type t, object parameter, System.Globalization.CultureInfo culture)
    {
        // Zero, negative counts and non-int values such as null or a long all collapse.
        if (value is int n)
        {
            return n > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object? value, Type t, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is Visibility v)
        {
            return v == Visibility.Visible ? 1 : 0;
        }
        return 0;
    }
}
