using System.Globalization;
using System.Windows.Media;

namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;

/// <summary>
/// The shared theme. Colours in the code are written for the light look; while a theme mapper is
/// installed (<see cref="Initialize"/>), <see cref="Adapt(Color, ThemeRole)"/> passes them through it.
/// Without one every colour comes back unchanged.
/// </summary>
public static class AppTheme
{
    private static Func<Color, ThemeRole, Color>? s_mapper;

    /// <summary>True while colours are being mapped for the active theme.</summary>
    public static bool IsDark => s_mapper is not null;

    /// <summary>Installs the mapper when <paramref name="adapt"/> is true; false (or a null mapper) maps nothing.</summary>
    public static void Initialize(bool adapt, Func<Color, ThemeRole, Color>? mapper)
        => s_mapper = adapt ? mapper : null;

    public static Color DarkOf(Color color, ThemeRole role) => s_mapper is { } map ? map(color, role) : color;

    public static Color Adapt(Color color, ThemeRole role) => DarkOf(color, role);

    /// <summary>Hex text (#RGB, #RRGGBB or #AARRGGBB) through the theme; text that is not hex comes back as given.</summary>
    public static string Adapt(string hex, ThemeRole role)
        => s_mapper is null || !TryParse(hex, out var color) ? hex : ToHex(DarkOf(color, role));

    public static bool TryParse(string? text, out Color color)
    {
        color = default;
        var s = text?.Trim();
        if (s is null || s.Length < 2 || s[0] != '#' || !uint.TryParse(s.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
        switch (s.Length - 1)
        {
            case 3: color = Color.FromRgb((byte)((v >> 8 & 0xF) * 17), (byte)((v >> 4 & 0xF) * 17), (byte)((v & 0xF) * 17)); return true;
            case 6: color = Color.FromRgb((byte)(v >> 16), (byte)(v >> 8), (byte)v); return true;
            case 8: color = Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v); return true;
            default: return false;
        }
    }

    public static string ToHex(Color color) => $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
}
