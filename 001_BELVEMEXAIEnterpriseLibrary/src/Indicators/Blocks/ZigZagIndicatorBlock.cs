/*
 * Builds a zigzag through CreateZigZag and reads the direction of its last leg by comparing the
 * last two points. Fewer than two points makes the result invalid. Only swingStrength comes from
 * the parameters; color and line width are fixed here.
 */
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// ZigZag indicator block - connects confirmed swing high/low points.
/// </summary>
public class ZigZagIndicatorBlock : IIndicatorBlock
{
    public string Key => "ZigZag";
    public string DisplayName => "ZigZag";
    public string Category => "Chart";

    public IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null)
    {
        int swingStrength = parameters?.GetValueOrDefault("swingStrength") is int s ? s : 5;

        // The color and line width are constants at this call, so callers can only change the
        // swing strength.
        var result = TechnicalIndicators.CreateZigZag(
            candles,
            strength: swingStrength,
            color: "#2196F3",
            lineWidth: 1.5
        );

        if (result.Points.Count < 2)
            return new IndicatorResult { IsValid = false };

        var lastPoint = result.Points[^1];
        var prevPoint = result.Points[^2];

        // Only a strictly higher last point is "Bullish"; a last point equal to the one before is
        // reported as "Bearish".
        string direction = lastPoint.Price > prevPoint.Price ? "Bullish" : "Bearish";

        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Direction"] = direction,
                ["LastPrice"] = lastPoint.Price,
                ["PrevPrice"] = prevPoint.Price,
                ["PointCount"] = result.Points.Count,
                ["SwingRange"] = Math.Abs(lastPoint.Price - prevPoint.Price)
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                [$"ZigZag.LastPrice"] = lastPoint.Price,
                [$"ZigZag.PrevPrice"] = prevPoint.Price
            },
            Description = $"ZigZag: {direction} ({result.Points.Count} points)"
        };
    }
}
