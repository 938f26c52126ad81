using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Chart;

/// <summary>
/// Serialises candles from <see cref="CandleDto"/> to the JSON
/// shape that the JavaScript chart wants: <c>{ time, open, high, low, close }</c>.
/// </summary>
public static class ChartCandleJson
{
    /// <summary>
    /// Camel case turns the record's Time, Open, High, Low and Close into the lower-case keys the
    /// chart script reads; without it the keys would keep their capitals.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    /// <summary>
    /// Serializes multiple candles to a JSON array where each candle object contains a time, open, high, low, and close value.
    /// </summary>
    /// <param name="candles">Is a collection of CandleDto objects.</param>
    public static string Candles(IEnumerable<CandleDto> candles)
        => JsonSerializer.Serialize(candles.Select(Point.From), Options);

    /// <summary>
    /// Serialises a single candle to a <see cref="Point"/> and serialises that to the JSON string.
    /// </summary>
    public static string Candle(CandleDto candle)
        => JsonSerializer.Serialize(Point.From(candle), Options);

    /// <summary>
    /// One candle in the shape the chart expects.
    /// </summary>
    /// <param name="Time">Integer unix timestamp in seconds to fit with the lightweight-charts payload.</param>
    /// <param name="Open">Opening price at that time.</param>
    /// <param name="High">High price at that time.</param>
    /// <param name="Low">Low price at that time.</param>
    /// <param name="Close">Close price at that time.</param>
    private readonly record struct Point(long Time, double Open, double High, double Low, double Close)
    {
        /// <summary>
        /// Prices are cast to double so they serialise as JSON numbers; a decimal such as
        /// 1.23456789012345678 loses precision beyond what a double holds. Time is passed through
        /// unchanged as seconds.
        /// </summary>
        public static Point From(CandleDto candle)
            => new(candle.Time, (double)candle.Open, (double)candle.High, (double)candle.Low, (double)candle.Close);
    }
}
