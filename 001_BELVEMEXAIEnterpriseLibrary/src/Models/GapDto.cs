using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// DTO for serializing gap (FVG) data to frontend charts.
/// Represents a Bullish or Bearish Fair Value Gap.
/// </summary>
public readonly record struct GapDto
{
    /// <summary>
    /// StartTime is Unix seconds, as read by ToUtcDateTime.
    /// </summary>
    public long StartTime { get; init; }
    public decimal TopPrice { get; init; }
    public decimal BottomPrice { get; init; }
    public GapType Type { get; init; }
    public string Color { get; init; }
    public bool IsMitigated { get; init; }

    /// <summary>
    /// Top and bottom are stored as given and not swapped when reversed.
    /// </summary>
    public GapDto(long startTime, decimal topPrice, decimal bottomPrice, GapType type, string? color = null, bool isMitigated = false)
    {
        StartTime = startTime;
        TopPrice = topPrice;
        BottomPrice = bottomPrice;
        Type = type;
        // A null color falls back to grey.
        Color = color ?? "#808080";
        IsMitigated = isMitigated;
    }

    /// <summary>
    /// Creates a GapDto for a bullish gap (green - price moved up).
    /// BottomPrice is the previous candle's high, top is the next candle's low.
    /// </summary>
    public static GapDto CreateBullish(
        long startTime,
        decimal bottomPrice,
        decimal topPrice,
        string? color = null,
        bool isMitigated = false)
    {
        // For a bullish gap the top is the later candle's low and the bottom the earlier candle's
        // high. Example: previous high 100, next low 105 gives a 100–105 gap.
        return new GapDto(
            startTime: startTime,
            topPrice: topPrice,
            bottomPrice: bottomPrice,
            type: GapType.Bullish,
            color: color ?? "#808080",
            isMitigated: isMitigated);
    }

    /// <summary>
    /// Creates a GapDto for a bearish gap (red - price moved down).
    /// TopPrice is the previous candle's low, bottom is the next candle's high.
    /// </summary>
    public static GapDto CreateBearish(
        long startTime,
        decimal topPrice,
        decimal bottomPrice,
        string? color = null,
        bool isMitigated = false)
    {
        // For a bearish gap the top is the earlier candle's low and the bottom the later candle's
        // high. Example: previous low 95, next high 90 gives a 90–95 gap.
        return new GapDto(
            startTime: startTime,
            topPrice: topPrice,
            bottomPrice: bottomPrice,
            type: GapType.Bearish,
            color: color ?? "#808080",
            isMitigated: isMitigated);
    }

    /// <summary>
    /// Returns a copy of this gap with the given mitigation status.
    /// </summary>
    public GapDto WithMitigationStatus(bool isMitigated) =>
        new GapDto(StartTime, TopPrice, BottomPrice, Type, Color, isMitigated);

    /// <summary>
    /// Gets the size of the gap (top - bottom).
    /// </summary>
    public decimal GetSize() => Math.Abs(TopPrice - BottomPrice);

    /// <summary>
    /// Checks if a price is within the gap range.
    /// </summary>
    public bool ContainsPrice(decimal price) =>
        price >= BottomPrice && price <= TopPrice;

    /// <summary>
    /// Gets the UTC DateTime representation of the start time.
    /// </summary>
    public DateTime ToUtcDateTime() =>
        DateTimeOffset.FromUnixTimeSeconds(StartTime).UtcDateTime;

    /// <summary>
    /// Returns a debug string representation.
    /// </summary>
    public override string ToString()
    {
        // Invariant culture keeps the date and decimal separators the same on every machine.
        var mitigationStatus = IsMitigated ? "Mitigated" : "Fresh";
        return string.Format(
            CultureInfo.InvariantCulture,
            "[{0}] {1:yyyy-MM-dd HH:mm} | {2:F2} - {3:F2} (Size: {4:F2}) [{5}]",
            Type, ToUtcDateTime(), BottomPrice, TopPrice, GetSize(), mitigationStatus);
    }
}
