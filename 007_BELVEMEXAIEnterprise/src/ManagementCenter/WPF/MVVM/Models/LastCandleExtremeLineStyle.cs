/*
 * Defines a per-timeframe style row for last-candle extreme lines and the persisted set of those
 * rows with a global on/off switch. Each row normalizes its colour and dash pattern against the
 * built-in style for its own timeframe and clamps its width to 1–8. Load rebuilds the list from
 * the built-in defaults, taking a saved row only when its timeframe matches. As a result, the
 * saved file cannot add, drop or reorder timeframes.
 */
using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Persistence;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>یک سطر کامل pivot کندل آخر.</summary>
public sealed class LastCandleExtremeLineStyle : ViewModelBase
{
    private string _color = "#9575CD";
    private int _lineWidth = 1;
    private string _dashPattern = "10,4,2,4";

    [JsonPropertyName("timeframe")]
    public string Timeframe { get; set; } = "1D";

    [JsonIgnore]
    public string DisplayName => LastCandleExtremeLevels.DisplayNameOf(Timeframe);

    [JsonPropertyName("color")]
    public string Color
    {
        get => _color;
        set
        {
            // The fallback depends on Timeframe, so Timeframe must already be set when Color is
            // assigned, or the "1D" initial value decides the default.
            var defaults = Default(Timeframe);
            SetProperty(ref _color, ChartLineStyleValues.NormalizeHexColor(value, defaults.Color));
        }
    }

    [JsonPropertyName("lineWidth")]
    public int LineWidth
    {
        get => _lineWidth;
        set => SetProperty(ref _lineWidth, ChartLineStyleValues.ClampLineWidth(value));
    }

    [JsonPropertyName("dashPattern")]
    public string DashPattern
    {
        get => _dashPattern;
        set
        {
            var defaults = Default(Timeframe);
            SetProperty(ref _dashPattern, ChartLineStyleValues.NormalizeDashPattern(value, defaults.DashPattern));
        }
    }

    /// <summary>
    /// Looks up the style for the timeframe with a null second argument; Color and DashPattern use
    /// the result as their fallback.
    /// </summary>
    private static LastCandleExtremeStyleV1 Default(string timeframe) => LastCandleExtremeLevels.StyleFor(timeframe, null);

    public LastCandleExtremeStyleV1 ToStyle() => new()
    {
        Timeframe = Timeframe,
        Color = Color,
        LineWidth = LineWidth,
        DashPattern = DashPattern
    };

    /// <summary>
    /// Timeframe is assigned before Color and DashPattern, so their normalization uses this
    /// timeframe's defaults rather than those of the initial "1D".
    /// </summary>
    public static LastCandleExtremeLineStyle FromDefault(LastCandleExtremeStyleV1 style) => new()
    {
        Timeframe = style.Timeframe,
        Color = style.Color,
        LineWidth = style.LineWidth,
        DashPattern = style.DashPattern
    };
}

/// <summary>تنظیمات پایدار pivot کندل آخر شامل روشن/خاموش کلی.</summary>
public sealed class LastCandleExtremeSettings
{
    private const string FileName = "last-candle-extremes.json";

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; } = true;

    [JsonPropertyName("timeframes")]
    public List<LastCandleExtremeLineStyle> Timeframes { get; set; } = Defaults();

    public static List<LastCandleExtremeLineStyle> Defaults() =>
        LastCandleExtremeLevels.DefaultStyles.Select(LastCandleExtremeLineStyle.FromDefault).ToList();

    public IReadOnlyList<LastCandleExtremeStyleV1> ToStyles() =>
        Timeframes.Select(item => item.ToStyle()).ToArray();

    public static string FilePath => AnalysisSettingsFolder.PathOf(FileName);

    public static Task<bool> SaveAsync(LastCandleExtremeSettings settings) =>
        SettingsFile.WriteAsync(FilePath, settings);

    public static LastCandleExtremeSettings Load()
    {
        try
        {
            var loaded = SettingsFile.Read<LastCandleExtremeSettings>(FilePath);
            if (loaded is null) return new LastCandleExtremeSettings();
            // If the file holds one row whose timeframe matches a default, that row replaces the
            // default and every other timeframe keeps its default. A null Timeframes list gives
            // all defaults, and the match is ordinal and case-sensitive.
            var timeframes = Defaults()
                .Select(fallback => loaded.Timeframes?.FirstOrDefault(item => string.Equals(item?.Timeframe, fallback.Timeframe, StringComparison.Ordinal)) ?? fallback)
                .ToList();
            return new LastCandleExtremeSettings
            {
                Enabled = loaded.Enabled,
                Timeframes = timeframes,
            };
        }
        catch { return new LastCandleExtremeSettings(); }
    }
}
