/*
 * Converts colour strings for the current theme. In light theme, or for blank input, the string
 * comes back unchanged; in dark theme it is mapped through AppTheme for foreground, background or
 * border use and returned as hex.
 */
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

public static class ThemeColor
{
    public static string Fg(string color) => Adapt(color, ThemeRole.Foreground);

    public static string Bg(string color) => Adapt(color, ThemeRole.Background);

    public static string Bd(string color) => Adapt(color, ThemeRole.Border);

    private static string Adapt(string color, ThemeRole role)
    {
        if (!AppTheme.IsDark || string.IsNullOrWhiteSpace(color)) return color;

        if (AppTheme.TryParse(color, out var lit))
            return AppTheme.ToHex(AppTheme.DarkOf(lit, role));
        try
        {
            return AppTheme.ToHex(AppTheme.DarkOf((Color)ColorConverter.ConvertFromString(color), role));
        }
        catch (FormatException)
        {
            // Strings that neither parser accepts pass through as given.
            return color;
        }
    }
}
