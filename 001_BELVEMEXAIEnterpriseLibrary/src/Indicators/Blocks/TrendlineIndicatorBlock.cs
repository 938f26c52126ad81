/*
 * Gets trendlines from DetectTrendlines, keeps those not broken, and reports the last active
 * line's type and its start and end prices. swingStrength and lookbackCount are read from the
 * parameters, defaulting to 5 and 4, and passed to detection.
 */
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// Trendline indicator block.
/// </summary>
public class TrendlineIndicatorBlock : IIndicatorBlock
{
    public string Key => "Trendline";
    public string DisplayName => "Trendline";
    public string Category => "Zone";

    public IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null)
    {
        int swingStrength = parameters?.GetValueOrDefault("swingStrength") is int ss ? ss : 5;
        // As with swingStrength, only a boxed int is taken; any other type keeps the default of 4.
        int lookbackCount = parameters?.GetValueOrDefault("lookbackCount") is int lc ? lc : 4;

        var lines = TechnicalIndicators.DetectTrendlines(candles, swingStrength, lookbackCount);
        // Broken lines are dropped here, yet TotalCount below still counts every line found,
        // broken or not.
        var active = lines.Where(t => !t.IsBroken).ToList();

        // If every line is broken, or none was found, the result is invalid.
        if (active.Count == 0)
            return new IndicatorResult { IsValid = false };

        // The last active line in the returned order is the one whose type and prices are
        // reported.
        var latest = active[^1];
        bool isSupport = latest.Type == TrendlineType.Support;

        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Type"] = isSupport ? "Support" : "Resistance",
                ["StartPrice"] = latest.StartPrice,
                ["EndPrice"] = latest.EndPrice,
                ["ActiveCount"] = active.Count,
                ["TotalCount"] = lines.Count
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                [$"Trendline.StartPrice"] = latest.StartPrice,
                [$"Trendline.EndPrice"] = latest.EndPrice
            },
            Description = $"Trendline: {(isSupport ? "Support" : "Resistance")} ({active.Count} active)"
        };
    }
}
