/*
 * Detects order blocks through TechnicalIndicators, drops the mitigated ones, and reports the last
 * remaining block with its top, bottom, midpoint and size. It also tells whether the last candle's
 * close lies inside a band around that block. The parameters swingStrength, requireBOS and
 * requireFreshFVG go straight to detection, while bufferMultiplier only sets the band width.
 */
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// Order Block indicator block — detects Order Blocks with optional mitigation and FVG filtering.
/// </summary>
public class OrderBlockIndicatorBlock : IIndicatorBlock
{
    public string Key => "OrderBlock";
    public string DisplayName => "Order Block";
    public string Category => "Zone";

    public IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null)
    {
        int swingStrength = parameters?.GetValueOrDefault("swingStrength") is int s ? s : 5;
        // Both flags are off unless the dictionary holds a boxed bool true; any other type or a
        // missing key counts as false.
        bool requireBOS = parameters?.GetValueOrDefault("requireBOS") is bool b && b;
        bool requireFreshFVG = parameters?.GetValueOrDefault("requireFreshFVG") is bool f && f;

        var blocks = TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
            candles,
            strength: swingStrength,
            requireFreshFVG: requireFreshFVG,
            requireBOS: requireBOS
        ).Where(o => !o.IsMitigated).ToList();

        // If every detected block is mitigated, or none was found, the result is invalid.
        if (blocks.Count == 0)
            return new IndicatorResult { IsValid = false };

        var latest = blocks[^1]; // Most recent unmitigated block
        var currentPrice = candles[^1].Close;

        decimal midpoint = (latest.TopPrice + latest.BottomPrice) / 2m;
        decimal blockSize = latest.TopPrice - latest.BottomPrice;

        // Only a boxed decimal is accepted; a double such as 0.5 is ignored and the default 0.5m
        // is used.
        decimal buffer = parameters?.GetValueOrDefault("bufferMultiplier") is decimal bm ? bm : 0.5m;
        decimal bufferRange = blockSize * buffer;

        // The band spreads above and below by size × multiplier. Example: top 110, bottom 100,
        // multiplier 0.5 gives 5, so closes from 95 to 115 inclusive count as near.
        bool priceNearBlock = currentPrice >= latest.BottomPrice - bufferRange &&
                              currentPrice <= latest.TopPrice + bufferRange;

        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["HasUnmitigatedBlock"] = true,
                ["PriceNearBlock"] = priceNearBlock,
                ["Direction"] = latest.Type == OrderBlockType.Bullish ? "Bullish" : "Bearish",
                ["Top"] = latest.TopPrice,
                ["Bottom"] = latest.BottomPrice,
                ["UnmitigatedCount"] = blocks.Count
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                [$"OrderBlock.Top"] = latest.TopPrice,
                [$"OrderBlock.Bottom"] = latest.BottomPrice,
                [$"OrderBlock.Mid"] = midpoint,
                [$"OrderBlock.Size"] = blockSize
            },
            Description = $"OB: {latest.TopPrice:N2}-{latest.BottomPrice:N2} ({blocks.Count} active)"
        };
    }
}
