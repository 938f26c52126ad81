using System;
using System.IO;

namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Chart;

/// <summary>
/// Inlines the lightweight-charts standalone bundle into the chart's
/// host HTML so it is available whenever the chart page loads — no
/// file:// or CDN fetch.
/// </summary>
public static class ChartLibrary
{
    /// <summary>Token in the chart HTML replaced by the script tag.</summary>
    public const string Placeholder = "<!-- INLINE_CHART_LIB_PLACEHOLDER -->";

    public static string PathIn(string appFolder) => Path.Combine(appFolder, RelativePath);

    /// <summary>
    /// Returns null when the bundle file is absent from the application folder, so the caller can
    /// fall back to the built-in copy.
    /// </summary>
    public static string? InlineInto(string html, string appFolder)
    {
        var full = PathIn(appFolder);
        if (!File.Exists(full)) return null;
        // Every occurrence of the placeholder is replaced; if the page has none, the HTML comes
        // back unchanged.
        return html.Replace(Placeholder, "<script>" + File.ReadAllText(full) + "</script>", StringComparison.Ordinal);
    }

    public static string InlineBuiltIn(string html)
    {
        // The resource name must match the embedded file's manifest name exactly, otherwise this
        // throws.
        using var stream = typeof(ChartLibrary).Assembly
            .GetManifestResourceStream("lightweight-charts.standalone.production.js")
            ?? throw new InvalidOperationException("The chart library is not inside the assembly.");
        using var reader = new StreamReader(stream);
        return html.Replace(Placeholder, "<script>" + reader.ReadToEnd() + "</script>", StringComparison.Ordinal);
    }

    /// <summary>
    /// Shared by PathIn, so the file is looked up under the application folder's Resources
    /// directory.
    /// </summary>
    public static string RelativePath { get; } = Path.Combine("Resources", "lightweight-charts.standalone.production.js");
}
