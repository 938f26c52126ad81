using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// Represents a single market structure point in a fractal chain.
/// Used to track Higher Highs (HH), Higher Lows (HL), Lower Highs (LH), Lower Lows (LL)
/// and Fractal Highs (FH), Fractal Lows (FL).
///
/// - HH (Higher High): higher high than previous fractal high
/// - HL (Higher Low): higher low than previous fractal low
/// - LH (Lower High): lower high than previous fractal high
/// - LL (Lower Low): lower low than previous fractal low
/// - FH/FL (Fractal High/Low): isolated fractal points without clear structure
/// </summary>
public readonly struct MarketStructurePoint
{
    /// <summary>
    /// Timestamp in milliseconds of the swing point
    /// </summary>
    public long Time { get; init; }
    
    /// <summary>
    /// Price level of the swing point
    /// </summary>
    public decimal Price { get; init; }
    
    /// <summary>
    /// Type of swing (high or low)
    /// </summary>
    public SwingType Type { get; init; }
    
    /// <summary>
    /// Market structure classification
    /// </summary>
    public StructureType Structure { get; init; }
    
    /// <summary>
    /// Index in the candle series (for referencing candle data)
    /// </summary>
    public int CandleIndex { get; init; }
    
    /// <summary>
    /// Whether this is a confirmed swing point (vs speculative/in-progress)
    /// </summary>
    public bool IsConfirmed { get; init; }
    
    /// <summary>
    /// Gets the display color based on structure type
    /// </summary>
    public string GetColor() => Structure switch
    {
        StructureType.HH or StructureType.HL => "#26a69a",      // Bullish green
        StructureType.LH or StructureType.LL => "#ef5350",      // Bearish red
        StructureType.FH or StructureType.FL => "#9e9e9e",      // Neutral gray
        _ => "#9e9e9e"
    };
    
    /// <summary>
    /// Gets the marker position for chart rendering
    /// </summary>
    public string GetMarkerPosition() => Type switch
    {
        SwingType.High => "aboveBar",
        _ => "belowBar"
    };
    
    /// <summary>
    /// Gets the marker shape for chart rendering
    /// </summary>
    public string GetMarkerShape() => Type switch
    {
        SwingType.High => "arrowDown",
        _ => "arrowUp"
    };
    
    public override string ToString()
    {
        // The check mark and question mark are non-ASCII, so any sink for this text must accept
        // Unicode.
        var confirmed = IsConfirmed ? "✓" : "?";
        // Invariant culture keeps the price at two decimals with a dot separator and comma
        // grouping, whatever the machine locale. An example is "[1700000000000] HH @ 1,234.50
        // (High) ✓".
        return string.Format(CultureInfo.InvariantCulture,
            "[{0}] {1} @ {2:N2} ({3}) {4}",
            Time, Structure, Price, Type, confirmed);
    }
}

/// <summary>
/// Market structure statistics for analysis
/// </summary>
public readonly struct MarketStructureStatistics
{
    /// <summary>
    /// Total number of structure points
    /// </summary>
    public int TotalPoints { get; init; }
    
    /// <summary>
    /// Number of Higher Highs
    /// </summary>
    public int HigherHighCount { get; init; }
    
    /// <summary>
    /// Number of Lower Highs
    /// </summary>
    public int LowerHighCount { get; init; }
    
    /// <summary>
    /// Number of Lower Lows
    /// </summary>
    public int LowerLowCount { get; init; }
    
    /// <summary>
    /// Number of Higher Lows
    /// </summary>
    public int HigherLowCount { get; init; }
    
    /// <summary>
    /// Dominant structure type (Bullish/Bearish/Neutral)
    /// </summary>
    public string DominantTrend { get; init; }
    
    /// <summary>
    /// TotalPoints is read as set. It is not derived from the four counts, which leave out FH and
    /// FL points, so it can exceed their sum.
    /// </summary>
    public override string ToString()
        => $"Total: {TotalPoints} | HH: {HigherHighCount}, HL: {HigherLowCount} | LH: {LowerHighCount}, LL: {LowerLowCount} | Trend: {DominantTrend}";
}
