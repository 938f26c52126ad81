using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// Candle DTO for Lightweight Charts — uses Unix seconds timestamp and OHLCV field names.
/// </summary>
public readonly record struct CandleDto
{
    /// <summary>
    /// Time is Unix seconds, not milliseconds; ToUtcDateTime reads it as seconds.
    /// </summary>
    [JsonPropertyName("time")] public long Time { get; init; }
    [JsonPropertyName("open")] public decimal Open { get; init; }
    [JsonPropertyName("high")] public decimal High { get; init; }
    [JsonPropertyName("low")] public decimal Low { get; init; }
    [JsonPropertyName("close")] public decimal Close { get; init; }
    [JsonPropertyName("volume")] public decimal Volume { get; init; }

    /// <summary>
    /// No check that Low ≤ Open, Close ≤ High; values are stored as given.
    /// </summary>
    public CandleDto(long time, decimal open, decimal high, decimal low, decimal close, decimal volume)
    {
        Time = time;
        Open = open;
        High = high;
        Low = low;
        Close = close;
        Volume = volume;
    }

    /// <summary>
    /// Factory method to create a CandleDto from a UTC DateTime and OHLCV values.
    /// </summary>
    public static CandleDto FromUtcDateTime(DateTime utcDateTime, decimal open, decimal high, decimal low, decimal close, decimal volume)
    {
        // A Local or Unspecified kind is rejected rather than converted, so the caller must state
        // UTC.
        if (utcDateTime.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("DateTime must be in UTC.", nameof(utcDateTime));
        }

        // Example: 2024-01-01 00:00:00 UTC becomes 1704067200.
        var unixSeconds = new DateTimeOffset(utcDateTime).ToUnixTimeSeconds();
        return new CandleDto(unixSeconds, open, high, low, close, volume);
    }

    /// <summary>
    /// Factory method to create a CandleDto from Unix milliseconds.
    /// </summary>
    public static CandleDto FromUnixMilliseconds(long unixMilliseconds, decimal open, decimal high, decimal low, decimal close, decimal volume)
    {
        // Integer division truncates toward zero, so sub-second parts are dropped; 1704067200999
        // ms becomes 1704067200 s. Negative values round toward zero too.
        var unixSeconds = unixMilliseconds / 1000;
        return new CandleDto(unixSeconds, open, high, low, close, volume);
    }

    /// <summary>
    /// Converts Unix seconds back to UTC DateTime.
    /// </summary>
    public DateTime ToUtcDateTime()
    {
        return DateTimeOffset.FromUnixTimeSeconds(Time).UtcDateTime;
    }

    /// <summary>
    /// String representation for debugging.
    /// </summary>
    public override string ToString()
    {
        return $"[{Time}] O:{Open} H:{High} L:{Low} C:{Close} V:{Volume}";
    }
}
