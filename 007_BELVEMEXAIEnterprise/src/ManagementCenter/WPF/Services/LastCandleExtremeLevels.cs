/*
 * Finds the high and low of the most recent fully closed daily or weekly candle, and supplies
 * default line styles and Persian labels for drawing them. A fixed Sources table maps each
 * supported timeframe key, "1D" and "1W", to its KlineInterval, its duration and a Persian unit
 * word. Every lookup goes through that table, and unsupported keys or intervals throw
 * ArgumentOutOfRangeException. FromSeries picks the latest candle that had already closed by
 * nowUtc, and Level turns it into two labeled price levels. StyleFor lets caller overrides win
 * over DefaultStyles.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

/// <summary>Client-closed 1D/1W highs and lows.</summary>
public static class LastCandleExtremeLevels
{
    /// <summary>
    /// Entries run from finer to coarser timeframe, and SourcesForChart returns intervals in this
    /// order. Adding a timeframe here also extends SourceTimeframes, NameOf and FromSeries.
    /// </summary>
    private static readonly (string Timeframe, KlineInterval Interval, TimeSpan Duration, string FarsiUnit)[] Sources =
    [
        ("1D", KlineInterval.OneDay, TimeSpan.FromDays(1), "روز"),
        ("1W", KlineInterval.OneWeek, TimeSpan.FromDays(7), "هفته"),
    ];

    /// <summary>
    /// One default style per timeframe key. StyleFor falls back to element 0 (the 1D style) for
    /// unknown keys, so the order of this list matters.
    /// </summary>
    public static IReadOnlyList<LastCandleExtremeStyleV1> DefaultStyles { get; } =
    [
        new()
        {
            Timeframe = "1D",
            Color = "#9575CD",
            LineWidth = 1,
            DashPattern = "10,4,2,4",
        },
        new()
        {
            Timeframe = "1W",
            Color = "#5E35B1",
            LineWidth = 1,
            DashPattern = "16,5,2,5",
        },
    ];

    /// <summary>
    /// Derived from Sources, so it gives ["1D", "1W"] and stays in step with the table.
    /// </summary>
    public static IReadOnlyList<string> SourceTimeframes { get; } = Sources.Select(source => source.Timeframe).ToArray();

    public static LastCandleExtremeStyleV1 StyleFor(
        string timeframe,
        IReadOnlyList<LastCandleExtremeStyleV1>? overrides = null)
    {
        // Matching is ordinal and case-sensitive, so "1d" or "4H" miss and fall back to the 1D
        // default style.
        var fallback = DefaultStyles.FirstOrDefault(style =>
            string.Equals(style.Timeframe, timeframe, StringComparison.Ordinal))
        ?? DefaultStyles[0];
        // The first override with a matching key wins. With null or no matching override, the
        // default fallback is returned.
        return overrides?.FirstOrDefault(style =>
            string.Equals(style.Timeframe, timeframe, StringComparison.Ordinal))
        ?? fallback;
    }

    /// <summary>Closed 1D or 1W source rows that support the selected chart timeframe, fine to coarse.</summary>
    public static IReadOnlyList<KlineInterval> SourcesForChart(KlineInterval chartInterval)
        => Sources
            .Where(source => source.Interval >= chartInterval)
            .Select(source => source.Interval)
            .ToArray();

    /// <summary>
    /// For an interval not in Sources, FirstOrDefault returns the default tuple whose Timeframe is
    /// null, and the ?? then throws.
    /// </summary>
    public static string NameOf(KlineInterval interval) =>
        Sources.FirstOrDefault(source => source.Interval == interval).Timeframe
        ?? throw new ArgumentOutOfRangeException(nameof(interval), interval, "Only 1D and 1W are supported.");

    public static string DisplayNameOf(string timeframe) => timeframe switch
    {
        "1D" => "روزانه",
        "1W" => "هفتگی",
        _ => timeframe,
    };

    public static IReadOnlyList<LastCandleExtremeLevel> FromSeries(
        string timeframe,
        IReadOnlyList<CandleDto> candles,
        DateTimeOffset nowUtc)
    {
        ArgumentNullException.ThrowIfNull(candles);
        // The same default-tuple check as NameOf: a missing key leaves source.Timeframe null.
        var source = Sources.FirstOrDefault(item => string.Equals(item.Timeframe, timeframe, StringComparison.Ordinal));
        if (source.Timeframe is null)
            throw new ArgumentOutOfRangeException(nameof(timeframe), timeframe, "Only 1D and 1W are supported.");

        // Input order does not matter. The loop keeps the candle with the greatest start time
        // among the closed ones, and on equal start times it keeps the first seen.
        CandleDto? latest = null;
        var latestStart = DateTimeOffset.MinValue;
        foreach (var candle in candles)
        {
            // Candle.Time is read as Unix seconds giving the candle's start.
            var start = DateTimeOffset.FromUnixTimeSeconds(candle.Time).ToUniversalTime();
            // A candle counts as closed when start plus duration is at or before nowUtc. For
            // example, with now at 10:00 UTC, today's 1D candle from 00:00 ends at the next
            // midnight and is skipped. Yesterday's candle ends exactly at today's 00:00 and is
            // kept.
            if (start + source.Duration > nowUtc || (latest is not null && start <= latestStart))
                continue;
            latest = candle;
            latestStart = start;
        }
        // With an empty series or no closed candle, no levels are produced.
        if (latest is not CandleDto latestCandle)
            return [];

        // Always two levels, high first and then low, both anchored at the chosen candle's start
        // time.
        return
        [
            Level(source.Timeframe, source.FarsiUnit, LastCandleExtremeSide.High, latestCandle.High, latestStart),
            Level(source.Timeframe, source.FarsiUnit, LastCandleExtremeSide.Low, latestCandle.Low, latestStart),
        ];
    }

    /// <summary>
    /// The label is the prefix سقف for the high side or کف for the low side, followed by the unit
    /// word from Sources.
    /// </summary>
    private static LastCandleExtremeLevel Level(
        string timeframe,
        string faName,
        LastCandleExtremeSide side,
        decimal price,
        DateTimeOffset startTimeUtc)
        => new()
        {
            Timeframe = timeframe,
            Side = side,
            Price = price,
            StartTimeUtc = startTimeUtc,
            Label = side == LastCandleExtremeSide.High ? $"سقف {faName}" : $"کف {faName}",
        };
}
