/*
 * Adapts the chart's market-structure detection into ExternalSwingV1 swings, and separates the
 * newest detected point as a pending swing. Closed candles are converted to CandleDto and passed
 * to TechnicalIndicators.DetectMarketStructure with the given strength and the shared
 * SwingStrengthService deviation. Points whose CandleIndex falls below a guard are dropped from
 * both the confirmed list and the pending slot. DetectSwings is the same computation but returns
 * only the confirmed list.
 */
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

/// <summary>Confirmed and in-progress endpoint of the Management Center's chart ZigZag.</summary>
public sealed record StructureSwingsV1(
    IReadOnlyList<ExternalSwingV1> Confirmed,
    ExternalSwingV1? Pending);

/// <summary>
/// Implements ILiquidityStructureSwingSource on top of the chart's own market-structure detector.
/// </summary>
public sealed class LiquidityStructureSwingSource : ILiquidityStructureSwingSource
{
    /// <summary>Enough closed bars to confirm a swing that finishes at the cutoff.</summary>
    public static int RecommendedLeadingGuardBars(int strength) => strength * 10 + 20;

    public IReadOnlyList<ExternalSwingV1> DetectSwings(
        string timeframe,
        IReadOnlyList<ClosedCandleV1> candles,
        int strength,
        int leadingGuardBars)
        => DetectSwingsWithPending(timeframe, candles, strength, leadingGuardBars).Confirmed;

    public StructureSwingsV1 DetectSwingsWithPending(
        string timeframe,
        IReadOnlyList<ClosedCandleV1> candles,
        int strength,
        int leadingGuardBars)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(timeframe);
        ArgumentNullException.ThrowIfNull(candles);
        ArgumentOutOfRangeException.ThrowIfNegative(leadingGuardBars);
        // Detection needs at least 2 * strength + 1 candles, for example 11 at strength 5. With
        // fewer candles, or a strength below 1, it returns empty results without detecting
        // anything.
        if (strength < 1 || candles.Count < strength * 2 + 1) return new([], null);

        var converted = new List<CandleDto>(candles.Count);
        foreach (var candle in candles)
        {
            // Each candle is keyed by its UTC open time, so mapped swings carry open times.
            converted.Add(CandleDto.FromUtcDateTime(
                candle.Key.OpenTimeUtc.UtcDateTime,
                candle.Open,
                candle.High,
                candle.Low,
                candle.Close,
                candle.Volume));
        }

        // The deviation is read from global static state at call time, so the same candles can
        // give different swings after ApplyDeviation.
        var points = TechnicalIndicators.DetectMarketStructure(
            converted,
            strength,
            SwingStrengthService.DeviationPercent);
        if (points.Count == 0) return new([], null);

        // Only the raw right edge confirms on the real tick, so hide any swing whose internal
        // dependency window still reaches that edge. Historical pivots remain untouched.
        var guard = Math.Min(leadingGuardBars, candles.Count / 4);
        var confirmed = new List<ExternalSwingV1>(Math.Max(0, points.Count - 1));
        // Stops before the last point, which is reported separately as pending.
        for (var i = 0; i < points.Count - 1; i++)
        {
            var point = points[i];
            if (point.CandleIndex >= guard) confirmed.Add(Map(timeframe, point));
        }

        var pendingPoint = points[^1];
        // Pending can be null while the confirmed list is non-empty, or present while it is empty.
        var pending = pendingPoint.CandleIndex < guard ? null : Map(timeframe, pendingPoint);
        return new(confirmed, pending);
    }

    /// <summary>
    /// Point.Time is Unix seconds, and any swing type other than High maps to Low.
    /// </summary>
    private static ExternalSwingV1 Map(string timeframe, MarketStructurePoint point) => new()
    {
        Timeframe = timeframe,
        PivotOpenTimeUtc = DateTimeOffset.FromUnixTimeSeconds(point.Time).ToUniversalTime(),
        PivotType = point.Type == SwingType.High ? LiquidityPivotTypeV1.High : LiquidityPivotTypeV1.Low,
    };
}
