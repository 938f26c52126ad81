using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;

namespace App.Core;

/// <summary>
/// The lab's named colours for the active theme (the same values as <c>LabColors</c>), and the two
/// role mappers the shared theme is initialised with: colours written for the light look are kept
/// in light mode and mapped to the dark palette by role in dark mode.
/// </summary>
internal static class ThemePalette
{
    private static Color Pick(uint dark, uint light)
    {
        uint v = ThemeManager.IsLight ? light : dark;
        return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    public static Color Window => Pick(0xFF0B1C2A, 0xFFFFFFFF);
    public static Color Raised => Pick(0xFF153046, 0xFFEEF3F6);
    public static Color Deep => Pick(0xFF1C4A66, 0xFFCDEBEF);
    public static Color Line => Pick(0xFF2B5370, 0xFFCED7DE);
    public static Color Text => Pick(0xFFE3EEF3, 0xFF1F2A33);
    public static Color TextSoft => Pick(0xFF9FB6C4, 0xFF5A6A76);
    public static Color Accent => Pick(0xFF0CB6C4, 0xFF08808B);
    public static Color Green => Pick(0xFF3FD18C, 0xFF2E7D32);
    public static Color Coral => Pick(0xFFFF7A6B, 0xFFC62828);
    public static Color Amber => Pick(0xFFF5B942, 0xFFE0A400);

    /// <summary>Light mode: colours are written for the light look, so they are kept.</summary>
    public static Color AdjustForRole(Color color, ThemeRole role) => color;

    /// <summary>
    /// Dark mode: surfaces (window, background, fill, chrome) take the lightness mirrored into the
    /// dark band, text and lines the mirror into the light band; hue and saturation stay.
    /// </summary>
    public static Color MapToRole(Color color, ThemeRole role)
    {
        var (h, s, l) = ToHsl(color);
        double mapped = role switch
        {
            ThemeRole.Window or ThemeRole.Background or ThemeRole.Fill or ThemeRole.Chrome => 0.06 + (1 - l) * 0.22,
            ThemeRole.Line or ThemeRole.Border or ThemeRole.Stroke => 0.25 + (1 - l) * 0.25,
            ThemeRole.Text or ThemeRole.Foreground or ThemeRole.GlyphOnContainer => 0.72 + (1 - l) * 0.24,
            _ => l,
        };
        return FromHsl(color.A, h, s, mapped);
    }

    /// <summary>Hue in degrees (0-360), saturation and lightness in 0-1.</summary>
    public static (double H, double S, double L) ToHsl(Color color)
    {
        double r = color.R / 255d, g = color.G / 255d, b = color.B / 255d;
        double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), l = (max + min) / 2;
        if (max == min) return (0, 0, l);
        double d = max - min, s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
        double h = max == r ? (g - b) / d + (g < b ? 6 : 0) : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
        return (h * 60, s, l);
    }

    public static Color FromHsl(byte alpha, double hue, double saturation, double lightness)
    {
        double h = (hue % 360 + 360) % 360 / 360, s = Math.Clamp(saturation, 0, 1), l = Math.Clamp(lightness, 0, 1);
        double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
        byte Channel(double t)
        {
            t = t < 0 ? t + 1 : t > 1 ? t - 1 : t;
            double v = t < 1d / 6 ? p + (q - p) * 6 * t : t < 0.5 ? q : t < 2d / 3 ? p + (q - p) * (2d / 3 - t) * 6 : p;
            return (byte)Math.Round(v * 255);
        }
        return Color.FromArgb(alpha, Channel(h + 1d / 3), Channel(h), Channel(h - 1d / 3));
    }
}
