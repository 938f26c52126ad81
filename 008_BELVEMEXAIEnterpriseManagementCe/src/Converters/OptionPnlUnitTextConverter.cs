/*
 * Turns an OptionPnlUnit into its display label. Any unit not listed falls to the default label,
 * and non-enum input gives an empty string.
 */
using System.Globalization;
using System.Windows.Data;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Converters;

public sealed class OptionPnlUnitTextConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is OptionPnlUnit unit ? unit switch
        {
            OptionPnlUnit.PercentOfCost => "٪ نسبت به پریمیوم",
            OptionPnlUnit.ContractValue    => "ارزش قرارداد",
            OptionPnlUnit.PercentOfMaxRisk    => "٪ از حداکثر ریسک",
            _                              => "سود/زیان دلاری",
        } : "";

    /// <summary>
    /// Converting back leaves the bound source untouched instead of throwing.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => System.Windows.Data.Binding.DoNothing;
}
