/*
 * Runs the shared change-of-character detection and turns the last entry it returns into an
 * indicator result. Swing strength is handled the same way as in the BOS block, and an empty
 * detection gives an invalid result.
 */
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// بلاک شاخص Change of Character - شکست روند قبلی و شروع چرخش جدید
/// </summary>
public class ChochIndicatorBlock : IIndicatorBlock
{
    public string Key => "CHOCH";
    public string DisplayName => "Change of Character";
    public string Category => "Structure";

    public IndicatorResult Evaluate(IReadOnlyList<Models.CandleDto> candles, Dictionary<string, object>? parameters = null)
    {
        // Only a boxed int under "swingStrength" is used. Null parameters, a missing key or
        // another numeric type keep the default of 5.
        var swingStrength = parameters?.GetValueOrDefault("swingStrength") is int s ? s : 5;
        var chochList = TechnicalIndicators.DetectCHOCH(candles, swingStrength);

        // Fields and PriceLevels default to empty, so callers find no keys when nothing was
        // detected.
        if (chochList.Count == 0)
        {
            return new IndicatorResult { IsValid = false };
        }

        var latestChoch = chochList[^1];
        // Every type other than BullishReversal is labelled Bearish, both in Direction and in
        // Description.
        var isBullishReversal = latestChoch.Type == CHOCHType.BullishReversal;

        // Unlike the BOS block, both the swing level and the break price are published as price
        // levels, and PreviousTrend is passed through unchanged.
        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Direction"] = isBullishReversal ? "Bullish" : "Bearish",
                ["Level"] = latestChoch.Price,
                ["BreakPrice"] = latestChoch.BreakPrice,
                ["CandleIndex"] = latestChoch.CandleIndex,
                ["PreviousTrend"] = latestChoch.PreviousTrend,
                ["Count"] = chochList.Count
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                ["CHOCH.Level"] = latestChoch.Price,
                ["CHOCH.BreakPrice"] = latestChoch.BreakPrice
            },
            Description = $"CHOCH: {(isBullishReversal ? "Bullish" : "Bearish")} reversal @ {latestChoch.Price:N8}"
        };
    }
}
