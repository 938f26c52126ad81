/*
 * Holds the drawing style for each source timeframe: its label, pivot colors, line width, dash
 * pattern and rank. Four built-in styles, for 1H, 4H, 1D and 1W, grow in width and dash length as
 * the timeframe rises. For picks a style by timeframe, checking an optional override list first
 * and falling back to the built-ins.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Presentation;

public sealed record TimeframeStyleV1
{
    /// <summary>
    /// The same built-in instances back both Defaults and For, so every caller gets the same
    /// objects. Their init-only properties cannot be reassigned after creation.
    /// </summary>
    private static readonly TimeframeStyleV1 OneHour = new()
    {
        Timeframe = "1H",
        ShortLabel = "1H",
        HighPivotColor = "#EF9A9A",
        LowPivotColor = "#A5D6A7",
        LineWidth = 1,
        DashPattern = "3,4",
        Rank = 1
    };

    private static readonly TimeframeStyleV1 FourHour = new()
    {
        Timeframe = "4H",
        ShortLabel = "4H",
        HighPivotColor = "#EF5350",
        LowPivotColor = "#66BB6A",
        LineWidth = 2,
        DashPattern = "7,5",
        Rank = 2
    };

    private static readonly TimeframeStyleV1 OneDay = new()
    {
        Timeframe = "1D",
        ShortLabel = "D",
        HighPivotColor = "#C62828",
        LowPivotColor = "#2E7D32",
        LineWidth = 3,
        DashPattern = "13,7",
        Rank = 3
    };

    private static readonly TimeframeStyleV1 OneWeek = new()
    {
        Timeframe = "1W",
        ShortLabel = "W",
        HighPivotColor = "#7F0000",
        LowPivotColor = "#1B5E20",
        LineWidth = 4,
        DashPattern = "20,10",
        Rank = 4
    };

    /// <summary>Визуальное правило: чем выше таймфрейм, тем больше линия.</summary>
    public static IReadOnlyList<TimeframeStyleV1> Defaults { get; } =
        new ReadOnlyCollection<TimeframeStyleV1>(
        [
            OneHour,
            FourHour,
            OneDay,
            OneWeek
        ]);

    /// <summary>
    /// An unknown timeframe gets the 4H style instead of an error, so any source string can still
    /// be drawn.
    /// </summary>
    public static TimeframeStyleV1 For(string sourceTimeframe) =>
        sourceTimeframe switch
        {
            "1H" => OneHour,
            "4H" => FourHour,
            "1D" => OneDay,
            "1W" => OneWeek,
            _ => FourHour
        };

    public static TimeframeStyleV1 For(
        string sourceTimeframe,
        IReadOnlyList<TimeframeStyleV1>? overrides)
    {
        // An override wins only on an exact ordinal timeframe match, and the first match in list
        // order is used. With no match, the result is the same built-in style that the
        // single-argument For returns.
        if (overrides is null || overrides.Count == 0)
            return For(sourceTimeframe);
        foreach (var candidate in overrides)
            if (string.Equals(candidate?.Timeframe, sourceTimeframe, StringComparison.Ordinal))
                return candidate;
        return For(sourceTimeframe);
    }

    public required string Timeframe { get; init; }
    public required string ShortLabel { get; init; }
    public required string HighPivotColor { get; init; }
    public required string LowPivotColor { get; init; }
    public required int LineWidth { get; init; }
    public required string DashPattern { get; init; }
    /// <summary>
    /// Rank runs from 1 to 4 in step with the timeframe, from 1H up to 1W.
    /// </summary>
    public required int Rank { get; init; }
}
