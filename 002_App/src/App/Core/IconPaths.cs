/*
 * Defines a three-member tone enum and a static class of SVG path-data string constants for icons;
 * all are compile-time values with no state or behavior.
 */
using System.Diagnostics.CodeAnalysis;

namespace App.Core;

internal enum IconTone
{
    Accent,
    Up,
    Down,
}

internal static class IconPaths
{
    public const string Coins = "M12 3C7.6 3 4 4.3 4 6v12c0 1.7 3.6 3 8 3s8-1.3 8-3V6c0-1.7-3.6-3-8-3z M4 6c0 1.7 3.6 3 8 3s8-1.3 8-3 M4 10c0 1.7 3.6 3 8 3s8-1.3 8-3 M4 14c0 1.7 3.6 3 8 3s8-1.3 8-3";
    public const string TrendUp = "M3 17L9 11L13 15L21 7 M15 7H21V13";
    /// <summary>
    /// Mirror of TrendUp about y = 12, since each y becomes 24 minus y: 17 becomes 7 and V13
    /// becomes V11.
    /// </summary>
    public const string TrendDown = "M3 7L9 13L13 9L21 17 M15 17H21V11";
    public const string Shield = "M12 3L20 6V11C20 16 16.6 19.5 12 21C7.4 19.5 4 16 4 11V6Z";
    /// <summary>
    /// Repeats Shield verbatim, then adds the check stroke as a second subpath, so outline edits
    /// must be copied here.
    /// </summary>
    public const string ShieldCheck = "M12 3L20 6V11C20 16 16.6 19.5 12 21C7.4 19.5 4 16 4 11V6Z M8.5 12L11 14.5L15.5 9.5";
    public const string DoubleUp = "M6 12L12 6L18 12 M6 18L12 12L18 18";
    public const string DoubleDown = "M6 6L12 12L18 6 M6 12L12 18L18 12";
    public const string Sideways = "M3 12H21 M7 8L3 12L7 16 M17 8L21 12L17 16";
    public const string Pulse = "M2 12H6L9 5L13 19L16 9L18 12H22";
    /// <summary>
    /// The circle arc ends at 11.99 instead of 12 because SVG skips an arc whose end point equals
    /// its start.
    /// </summary>
    public const string Question = "M12 3A9 9 0 1 1 11.99 3Z M9.5 9.5A2.5 2.5 0 1 1 13 11.8C12.3 12.2 12 12.8 12 13.5V14 M12 17V17.6";
    public const string Scale = "M12 4V20 M7 20H17 M5 7H19 M5 7L2 13C2 14.7 3.3 16 5 16C6.7 16 8 14.7 8 13Z M19 7L16 13C16 14.7 17.3 16 19 16C20.7 16 22 14.7 22 13Z";
    public const string Bolt = "M13 2L4 14H11L10 22L20 9H13Z";
}
