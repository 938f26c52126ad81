using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;

namespace App.Core;

/// <summary>
/// Keeps dark text readable on dark backgrounds while the dark theme is active.
/// </summary>
internal static class ContrastEnforcer
{
    /// <summary>
    /// The WCAG contrast ratio floor for text.
    /// </summary>
    public const double MinContrast = 4.5;
    /// <summary>
    /// Lightness below this counts as dark text.
    /// </summary>
    public const double DarkText = 0.45;

    /// <summary>
    /// Replaces dark text on a dark backdrop with its theme-mapped color when that improves
    /// a contrast below <see cref="MinContrast"/>. Does nothing in the light theme.
    /// </summary>
    public static void EnsureReadableText(TextBlock text)
    {
        // Only dark themes are checked; light-theme text is never changed.
        if (ThemeManager.IsLight) return;
        SolidColorBrush? foreground = text.Foreground as SolidColorBrush;
        // Skips brushes that are not solid, are less than half opaque, or are already light, with
        // HSL lightness of at least 0.45.
        if (foreground is not { Color.A: >= 128 } || ThemePalette.ToHsl(foreground.Color).Item3 >= DarkText)
            return;
        Color color = ThemePalette.MapToRole(foreground.Color, ThemeRole.Foreground);
        // Without a known background the check falls back to the theme window colour.
        if (!IsContrastTooLow(foreground.Color, color, FindInheritedBackground(text)))
            return;
        SolidColorBrush brush = new(color);
        brush.Freeze();
        // SetCurrentValue keeps bindings and styles on the property; a plain assignment would
        // replace them with a local value.
        text.SetCurrentValue(TextBlock.ForegroundProperty, brush);
    }

    /// <summary>Whether <paramref name="current"/> is below <see cref="MinContrast"/> against
    /// the backdrop (the theme window color when none is known) AND
    /// <paramref name="candidate"/> would strictly improve that contrast.</summary>
    public static bool IsContrastTooLow(Color current, Color candidate, Color? background)
    {
        Color backdrop = background ?? ThemePalette.Window;
        double currentRatio = ContrastRatio(current, backdrop), candidateRatio = ContrastRatio(candidate, backdrop);
        // Requiring strict improvement means a mapped colour that reads worse is never applied.
        return currentRatio < MinContrast && candidateRatio > currentRatio;
    }

    /// <summary>The WCAG contrast ratio of two colors, 1:1 (same) to 21:1
    /// (maximum).</summary>
    public static double ContrastRatio(Color first, Color second)
    {
        double firstLuminance = RelativeLuminance(first), secondLuminance = RelativeLuminance(second);
        // The 0.05 offsets keep black against black at 1:1 and make white against black 21:1.
        return (Math.Max(firstLuminance, secondLuminance) + 0.05) / (Math.Min(firstLuminance, secondLuminance) + 0.05);
    }

    /// <summary>
    /// Replaces a dark <c>Foreground</c> with its theme-mapped color when the contrast
    /// against the control's backdrop is too low. The backdrop is the control's own solid
    /// background, else its template root's or the nearest ancestor's; a gradient background
    /// counts as white. Does nothing in the light theme.
    /// </summary>
    public static void EnsureReadableControl(Control control)
    {
        if (ThemeManager.IsLight) return;
        SolidColorBrush? foreground = control.Foreground as SolidColorBrush;
        if (foreground is not { Color.A: >= 128 } || ThemePalette.ToHsl(foreground.Color).Item3 >= DarkText)
            return;
        // A half-transparent or absent own background falls back to the template root, then to
        // ancestors; a gradient is treated as white.
        Color? background = control.Background is SolidColorBrush { Color.A: >= 128 } solid
            ? solid.Color
            : control.Background is not GradientBrush
                ? BackgroundFromTemplate(control) ?? FindInheritedBackground(control)
                : Colors.White;
        Color color = ThemePalette.MapToRole(foreground.Color, ThemeRole.Foreground);
        if (!IsContrastTooLow(foreground.Color, color, background))
            return;
        // The brush is frozen before it is assigned.
        SolidColorBrush brush = new(color);
        brush.Freeze();
        control.SetCurrentValue(Control.ForegroundProperty, brush);
    }

    private static Color? BackgroundFromTemplate(Control control)
    {
        if (VisualTreeHelper.GetChildrenCount(control) == 0) return null;
        var child = VisualTreeHelper.GetChild(control, 0);
        // Only the first visual child is checked, which is usually the template root.
        if (child is Border b && b.Background is SolidColorBrush bb && bb.Color.A >= 128)
            return bb.Color;
        return child is Panel p && p.Background is SolidColorBrush pb && pb.Color.A >= 128
            ? pb.Color : null;
    }

    /// <summary>The nearest concrete ancestor backdrop: the first parent among
    /// Border/Panel/Control/TextBlock whose Background is a non-transparent SolidColorBrush;
    /// a GradientBrush backdrop yields white.</summary>
    public static Color? FindInheritedBackground(DependencyObject element)
    {
        for (var parent = VisualTreeHelper.GetParent(element); parent is not null; parent = VisualTreeHelper.GetParent(parent))
        {
            Brush? bg = parent switch
            {
                Border bd => bd.Background, Panel pn => pn.Background,
                Control ctl => ctl.Background, TextBlock tb => tb.Background, _ => null,
            };
            // Backgrounds that are mostly transparent are passed over, so the search goes on to
            // the next parent.
            if (bg is SolidColorBrush solid && solid.Color.A >= 128) return solid.Color;
            if (bg is GradientBrush) return Colors.White; // any gradient counts as white
        }
        return null;
    }

    /// <summary>
    /// WCAG linear value of one sRGB channel.
    /// </summary>
    internal static double LinearizeChannel(byte channel)
    {
        double value = channel / 255.0;
        // For example, a channel of 128 gives 0.502, which linearises to about 0.216.
        return value <= 0.03928 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
    }

    internal static double RelativeLuminance(Color color) => 0.2126 * LinearizeChannel(color.R) + 0.7152 * LinearizeChannel(color.G) + 0.0722 * LinearizeChannel(color.B);
}
