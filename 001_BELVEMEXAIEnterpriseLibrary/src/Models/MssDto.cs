using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// DTO for serializing MSS (Market Structure Shift) data to frontend charts.
/// Represents a Bullish or Bearish MSS box with timestamps and price levels.
/// </summary>
public readonly record struct MssDto
{
    /// <summary>
    /// StartTime and EndTime are Unix seconds; only StartTime is used for the displayed time.
    /// </summary>
    public long StartTime { get; init; }
    public long EndTime { get; init; }
    public decimal HighPrice { get; init; }
    public decimal LowPrice { get; init; }
    public decimal OpenPrice { get; init; }
    public decimal ClosePrice { get; init; }
    public MssType Type { get; init; }
    public string Color { get; init; }

    /// <summary>
    /// High and low are stored as given, with no check that open and close lie between them.
    /// </summary>
    public MssDto(long startTime, long endTime, decimal highPrice, decimal lowPrice, decimal openPrice, decimal closePrice, MssType type, string? color = null)
    {
        StartTime = startTime;
        EndTime = endTime;
        HighPrice = highPrice;
        LowPrice = lowPrice;
        OpenPrice = openPrice;
        ClosePrice = closePrice;
        Type = type;
        // A null color falls back to grey.
        Color = color ?? "#808080";
    }

    /// <summary>
    /// Creates an MssDto for a bullish MSS with specified parameters.
    /// </summary>
    public static MssDto CreateBullish(long startTime, long endTime, decimal high, decimal low, decimal open, decimal close, string? color = null)
    {
        // The type is fixed by the factory, so callers cannot pass a mismatched type.
        return new MssDto(
            startTime: startTime,
            endTime: endTime,
            highPrice: high,
            lowPrice: low,
            openPrice: open,
            closePrice: close,
            type: MssType.Bullish,
            color: color ?? "#808080");
    }

    /// <summary>
    /// Creates an MssDto for a bearish MSS with specified parameters.
    /// </summary>
    public static MssDto CreateBearish(long startTime, long endTime, decimal high, decimal low, decimal open, decimal close, string? color = null)
    {
        return new MssDto(
            startTime: startTime,
            endTime: endTime,
            highPrice: high,
            lowPrice: low,
            openPrice: open,
            closePrice: close,
            type: MssType.Bearish,
            color: color ?? "#808080");
    }

    /// <summary>
    /// Gets the size of the MSS box (High - Low).
    /// </summary>
    public decimal GetSize() => Math.Abs(HighPrice - LowPrice);

    /// <summary>
    /// Gets the UTC DateTime representation of the start time.
    /// </summary>
    public DateTime ToUtcDateTime() => DateTimeOffset.FromUnixTimeSeconds(StartTime).UtcDateTime;

    /// <summary>
    /// Returns a debug string representation.
    /// </summary>
    public override string ToString()
    {
        // The output lists low before high, and invariant culture keeps the format the same on
        // every machine.
        return string.Format(
            CultureInfo.InvariantCulture,
            "[MSS {0}] {1:yyyy-MM-dd HH:mm} | {2:F2} - {3:F2} (Size: {4:F2})",
            Type, ToUtcDateTime(), LowPrice, HighPrice, GetSize());
    }
}
