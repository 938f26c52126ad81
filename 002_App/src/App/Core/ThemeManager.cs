using System;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using Localization;

namespace App.Core;

/// <summary>Switches the shared application theme between its dark and light variants.</summary>
internal static class ThemeManager
{
    /// <summary>True when the light theme is active.</summary>
    public static bool IsLight { get; private set; }

    /// <summary>
    /// Light and dark keys come from the string table; the key is not used by SetTheme itself.
    /// </summary>
    public static string ResolveThemeKey(bool light) => light
        ? StringTable.StringEntry098()
        : StringTable.StringEntry097();

    /// <summary>Returns to the default dark theme without a color mapper.</summary>
    internal static void ResetTheme()
    {
        IsLight = false;
        // False and a null mapper bring back the default dark theme with no colour mapping.
        BELVEMEX.AI.Enterprise.Ict.Presentation.Theming.AppTheme.Initialize(false, null);
    }

    public static void SetTheme(bool light)
    {
        // Set before Initialize, so ThemedValue reads made during initialisation already pick the
        // new theme.
        IsLight = light;
        // Light mode adjusts colours for their role, and dark mode maps them to a role.
        Func<Color, ThemeRole, Color> mapper = light ? ThemePalette.AdjustForRole : ThemePalette.MapToRole;
        BELVEMEX.AI.Enterprise.Ict.Presentation.Theming.AppTheme.Initialize(true, mapper);
    }
}

/// <summary>
/// A lazily created value with separate instances for the dark and the light theme; the
/// instance is picked by the active theme each time <see cref="Value"/> is read.
/// </summary>
internal sealed class ThemedValue<T>
{
    private readonly System.Lazy<T> _dark, _light;
    public ThemedValue(System.Func<T> dark, System.Func<T> light) { _dark = new(dark); _light = new(light); }
    /// <summary>One factory for both themes.</summary>
    public ThemedValue(System.Func<T> factory) : this(factory, factory)
    { }

    /// <summary>
    /// Each theme's factory runs at most once; switching themes never rebuilds a value already
    /// created.
    /// </summary>
    public T Value => ThemeManager.IsLight ? _light.Value : _dark.Value;
}
