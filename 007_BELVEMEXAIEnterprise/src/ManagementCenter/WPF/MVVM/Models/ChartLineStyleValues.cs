/*
 * Normalizes chart line settings: colours become uppercase #RRGGBB, widths are clamped to 1–8, and
 * dash patterns become positive invariant-culture numbers. Invalid input returns the caller's
 * fallback.
 */
namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

internal static class ChartLineStyleValues
{
    public const int MinLineWidth = 1;
    public const int MaxLineWidth = 8;

    public static string NormalizeHexColor(string? value, string fallback)
    {
        var c = value?.Trim();
        if (string.IsNullOrEmpty(c)) return fallback;
        if (!c.StartsWith('#')) c = $"#{c}";
        // For example, 'ff8800' gains a '#' and becomes '#FF8800', while '#FFF' fails the length
        // check.
        if (c.Length != 7 || !c[1..].All(Uri.IsHexDigit)) return fallback;
        return c.ToUpperInvariant();
    }

    public static int ClampLineWidth(int value) => Math.Clamp(value, MinLineWidth, MaxLineWidth);

    public static string NormalizeDashPattern(string? value, string fallback)
    {
        var parts = (value ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(part => double.TryParse(part, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var n) && n > 0 ? n : -1)
            .ToArray();
        // Bad or non-positive entries were mapped to -1, so both '4' and '4,0' yield the fallback.
        if (parts.Length < 2 || !parts.All(part => part > 0)) return fallback;
        return string.Join(",", parts.Select(part =>
            part.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    }
}
