using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// Pre-computed Higher Timeframe structure context — swing points, MSS,
/// EMA, and trend direction, with helpers to look up nearby swing levels.
/// </summary>
public sealed class HtfStructureContext
{
    /// <summary>
    /// The timeframe this context was built from.
    /// </summary>
    public BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval Timeframe { get; init; }

    /// <summary>
    /// Trading symbol the HTF candles belong to.
    /// </summary>
    public string Symbol { get; init; } = string.Empty;

    /// <summary>
    /// Unix timestamp (seconds, UTC) when this context was built.
    /// </summary>
    public long BuiltAtUnixSec { get; init; }

    /// <summary>
    /// Classified swing points in chronological order.
    /// </summary>
    public IReadOnlyList<MarketStructurePoint> SwingPoints { get; init; }
        = Array.Empty<MarketStructurePoint>();

    /// <summary>
    /// MSS (Market Structure Shift) box(es) detected on HTF candles.
    /// </summary>
    public IReadOnlyList<MssDto> MssPoints { get; init; }
        = Array.Empty<MssDto>();

    /// <summary>
    /// HTF EMA(200) value.
    /// </summary>
    public decimal? Ema200 { get; init; }

    /// <summary>
    /// Trend direction on the HTF.
    /// null = no trend available.
    /// </summary>
    public SetupDirection? TrendDirection { get; init; }

    /// <summary>
    /// The last close price on the HTF.
    /// </summary>
    public decimal LastClosePrice { get; init; }

    /// <summary>
    /// Number of candles used to build this context.
    /// </summary>
    public int CandleCount { get; init; }

    /// <summary>Whether this context has enough data to be used for validation.</summary>
    public bool IsValid => CandleCount >= 15 && SwingPoints.Count >= 2 && LastClosePrice > 0;

    /// <summary>
    /// Finds the nearest swing point of type Low BELOW the reference price.
    /// </summary>
    public MarketStructurePoint? FindNearestSwingLowBelow(decimal referencePrice)
    {
        // Null means no swing low lies strictly below the reference price, including when
        // SwingPoints is empty.
        MarketStructurePoint? nearest = null;
        foreach (var sp in SwingPoints)
        {
            if (sp.Type != SwingType.Low) continue;
            // Strictly below: a swing low equal to the reference is skipped.
            if (sp.Price >= referencePrice) continue; // Not below reference
            // Among lows below the reference, the highest is the nearest. With lows 90, 95 and 98
            // and reference 97, 95 is returned. On equal prices the first one found is kept.
            if (nearest is null || sp.Price > nearest.Value.Price) // Closest (highest-low = nearest support)
                nearest = sp;
        }
        return nearest;
    }

    /// <summary>
    /// Finds the nearest swing point of type High ABOVE the reference price.
    /// </summary>
    public MarketStructurePoint? FindNearestSwingHighAbove(decimal referencePrice)
    {
        // Null means no swing high lies strictly above the reference price.
        MarketStructurePoint? nearest = null;
        foreach (var sp in SwingPoints)
        {
            if (sp.Type != SwingType.High) continue;
            // Strictly above: a swing high equal to the reference is skipped.
            if (sp.Price <= referencePrice) continue; // Not above reference
            // Among highs above the reference, the lowest is the nearest. With highs 110, 104 and
            // 99 and reference 100, 104 is returned. On equal prices the first one found is kept.
            if (nearest is null || sp.Price < nearest.Value.Price) // Closest (lowest-high = nearest resistance)
                nearest = sp;
        }
        return nearest;
    }

    /// <summary>
    /// Gets the most recent MSS matching the given type (Bullish or Bearish).
    /// Returns null if no MSS of that type exists.
    /// </summary>
    public MssDto? GetLatestMss(MssType type)
    {
        // MssPoints may contain both Bullish and Bearish entries.
        // Search from the end (most recent) backward.
        for (var i = MssPoints.Count - 1; i >= 0; i--)
        {
            // This assumes MssPoints is in time order, so the first match from the end is the most
            // recent one.
            if (MssPoints[i].Type == type)
                return MssPoints[i];
        }
        return null;
    }

    /// <summary>
    /// Builds a diagnostic summary for console logging — shows what HTF context was confirmed.
    /// </summary>
    public string ToDiagnosticString()
    {
        // Ema200 and TrendDirection may be null and show as "N/A" instead of an empty field.
        return $"HTF[{Timeframe}] {Symbol} @{LastClosePrice:F2} | " +
               $"Candles={CandleCount} | Swings={SwingPoints.Count} | " +
               $"MSS={MssPoints.Count} | " +
               $"EMA200={Ema200?.ToString("F2") ?? "N/A"} | " +
               $"Trend={TrendDirection?.ToString() ?? "N/A"} | " +
               $"Valid={IsValid}";
    }
}
