/*
 * Finds fair value gaps, keeps only those not marked mitigated, and describes the last remaining
 * gap against the close of the final candle. The result adds derived midpoint and size levels.
 * When no unmitigated gap remains, the result is invalid.
 */
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// بلاک شاخص Fair Value Gap - شکاف ارزش منصفانه
/// </summary>
public class FvgIndicatorBlock : IIndicatorBlock
{
    public string Key => "FVG";
    public string DisplayName => "Fair Value Gap";
    public string Category => "Zone";

    public IndicatorResult Evaluate(IReadOnlyList<Models.CandleDto> candles, Dictionary<string, object>? parameters = null)
    {
        // Mitigated gaps are dropped before anything is counted, so FreshCount and the reported
        // gap cover only unmitigated ones.
        var gaps = TechnicalIndicators.FindFairValueGapsWithMitigationStatus(candles, true)
            .Where(g => !g.IsMitigated)
            .ToList();

        if (gaps.Count == 0)
        {
            return new IndicatorResult { IsValid = false };
        }

        var latestGap = gaps[^1];
        // The close of the last candle stands in for the current price.
        var currentPrice = candles[^1].Close;
        var gapHigh = latestGap.TopPrice;
        var gapLow = latestGap.BottomPrice;
        // With TopPrice 110 and BottomPrice 100, Size is 10, and the Mid level below is (110 +
        // 100) / 2 = 105.
        var gapSize = gapHigh - gapLow;
        // Both bounds are inclusive: for a gap from 100 to 110, a close of 110 counts as inside,
        // while 110.01 does not.
        var priceInGap = currentPrice >= gapLow && currentPrice <= gapHigh;

        // HasFreshGap is always true here because the empty case has already returned. The
        // description prints the high before the low, with two decimals.
        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["HasFreshGap"] = true,
                ["PriceInGap"] = priceInGap,
                ["Direction"] = latestGap.Type == GapType.Bullish ? "Bullish" : "Bearish",
                ["High"] = gapHigh,
                ["Low"] = gapLow,
                ["FreshCount"] = gaps.Count
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                ["FVG.High"] = gapHigh,
                ["FVG.Low"] = gapLow,
                ["FVG.Mid"] = (gapHigh + gapLow) / 2,
                ["FVG.Size"] = gapSize
            },
            Description = $"FVG: {gapHigh:N2}-{gapLow:N2} ({gaps.Count} fresh)"
        };
    }
}
