/*
 * Runs the shared break-of-structure detection over the candles and turns the last entry it
 * returns into one indicator result. When nothing is detected, the result is invalid.
 * RegisterDefaults adds this block to the registry under the key "BOS".
 */
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// بلاک شاخص Break of Structure - آخرین شکست ساختار قیمتی
/// </summary>
public class BosIndicatorBlock : IIndicatorBlock
{
    public string Key => "BOS";
    public string DisplayName => "Break of Structure";
    public string Category => "Structure";

    public IndicatorResult Evaluate(IReadOnlyList<Models.CandleDto> candles, Dictionary<string, object>? parameters = null)
    {
        // Swing strength is read only when the dictionary holds a boxed int under "swingStrength".
        // Null parameters, a missing key or any other type (for example a long) fall back to 5.
        var swingStrength = parameters?.GetValueOrDefault("swingStrength") is int s ? s : 5;
        var bosList = TechnicalIndicators.DetectBreakOfStructure(candles, swingStrength);

        if (bosList.Count == 0)
        {
            return new IndicatorResult { IsValid = false };
        }

        // The last list entry is the one reported, while Count still gives how many were found.
        var latestBos = bosList[^1];
        // Any type other than Bullish is reported as Bearish.
        var isHigherHigh = latestBos.Type == BOSType.Bullish;

        // Only the swing price is exposed as a price level. The break price appears only in
        // Fields.
        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Direction"] = isHigherHigh ? "Bullish" : "Bearish",
                ["Level"] = latestBos.Price,
                ["BreakPrice"] = latestBos.BreakPrice,
                ["CandleIndex"] = latestBos.CandleIndex,
                ["Count"] = bosList.Count
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                ["BOS.Level"] = latestBos.Price
            },
            Description = $"BOS: {(isHigherHigh ? "Bullish" : "Bearish")} @ {latestBos.Price:N8}"
        };
    }
}
