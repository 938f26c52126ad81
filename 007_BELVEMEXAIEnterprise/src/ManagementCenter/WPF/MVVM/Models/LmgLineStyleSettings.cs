/*
 * Provides per-timeframe LMG pivot line styles (high and low colours, width and dash pattern) as
 * bindable rows and saves the list as JSON in the analysis settings folder. A row converts to
 * TimeframeStyleV1 by keeping the user's colours, width and dashes while taking timeframe, short
 * label and rank from TimeframeStyleV1.For. Load aligns saved rows to the built-in default list by
 * exact timeframe match.
 */
using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Persistence;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Presentation;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

public sealed class LmgTimeframeLineStyle : ViewModelBase
{
    private string _highColor = "#EF5350";
    private string _lowColor = "#66BB6A";
    private int _lineWidth = 2;
    private string _dashPattern = "7,5";

    [JsonPropertyName("timeframe")]
    public string Timeframe { get; set; } = "4H";
    [JsonIgnore]
    public string DisplayName => Timeframe switch { "1H" => "۱ ساعته", "4H" => "۴ ساعته", "1D" => "روزانه", "1W" => "هفتگی", _ => Timeframe };
    [JsonPropertyName("highColor")]
    public string HighColor { get => _highColor; set => SetProperty(ref _highColor, ChartLineStyleValues.NormalizeHexColor(value, "#EF5350")); }
    [JsonPropertyName("lowColor")]
    public string LowColor { get => _lowColor; set => SetProperty(ref _lowColor, ChartLineStyleValues.NormalizeHexColor(value, "#66BB6A")); }
    [JsonPropertyName("lineWidth")]
    public int LineWidth { get => _lineWidth; set => SetProperty(ref _lineWidth, ChartLineStyleValues.ClampLineWidth(value)); }
    [JsonPropertyName("dashPattern")]
    public string DashPattern { get => _dashPattern; set => SetProperty(ref _dashPattern, ChartLineStyleValues.NormalizeDashPattern(value, "7,5")); }

    public TimeframeStyleV1 ToStyle()
    {
        // Timeframe, ShortLabel and Rank come from the looked-up style, so those three cannot be
        // changed through this row.
        var fallback = TimeframeStyleV1.For(Timeframe);
        return new TimeframeStyleV1
        {
            Timeframe = fallback.Timeframe,
            ShortLabel = fallback.ShortLabel,
            HighPivotColor = HighColor,
            LowPivotColor = LowColor,
            LineWidth = LineWidth,
            DashPattern = DashPattern,
            Rank = fallback.Rank,
        };
    }

    public static LmgTimeframeLineStyle FromDefault(TimeframeStyleV1 style) => new()
    {
        Timeframe = style.Timeframe,
        HighColor = style.HighPivotColor,
        LowColor = style.LowPivotColor,
        LineWidth = style.LineWidth,
        DashPattern = style.DashPattern,
    };
}

public sealed class LmgLineStyleSettings
{
    private const string FileName = "lmg-line-styles.json";
    [JsonPropertyName("timeframes")]
    public List<LmgTimeframeLineStyle> Timeframes { get; set; } = Defaults();

    public static List<LmgTimeframeLineStyle> Defaults() =>
        TimeframeStyleV1.Defaults.Select(LmgTimeframeLineStyle.FromDefault).ToList();
    public IReadOnlyList<TimeframeStyleV1> ToStyles() => Timeframes.Select(item => item.ToStyle()).ToArray();
    public static string FilePath => AnalysisSettingsFolder.PathOf(FileName);
    public static Task<bool> SaveAsync(LmgLineStyleSettings settings) => SettingsFile.WriteAsync(FilePath, settings);
    public static LmgLineStyleSettings Load()
    {
        try
        {
            var loaded = SettingsFile.Read<LmgLineStyleSettings>(FilePath);
            // A null result, a null list or an empty list yields all defaults rather than an empty
            // style set.
            if (loaded?.Timeframes is null || loaded.Timeframes.Count == 0) return new LmgLineStyleSettings();
            // Each default timeframe takes the first saved row with the same timeframe, compared
            // ordinally and case-sensitively. Saved rows for other timeframes are dropped, and the
            // order follows the defaults.
            var timeframes = Defaults()
                .Select(fallback => loaded.Timeframes.FirstOrDefault(item => string.Equals(item?.Timeframe, fallback.Timeframe, StringComparison.Ordinal)) ?? fallback)
                .ToList();
            return new LmgLineStyleSettings { Timeframes = timeframes };
        }
        catch { return new LmgLineStyleSettings(); }
    }
}
