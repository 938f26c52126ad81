/*
 * Places the last close against the equilibrium that CalculatePremiumDiscount returns from recent
 * swings, labelling it Premium above, Discount below, or Equilibrium when equal. The swing high,
 * low, equilibrium and range go out as fields, and three of them as price levels.
 */
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// Premium/Discount zone indicator block.
/// </summary>
public class PremiumDiscountIndicatorBlock : IIndicatorBlock
{
    public string Key => "PremiumDiscount";
    public string DisplayName => "Premium / Discount";
    public string Category => "Zone";

    public IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null)
    {
        int swingStrength = parameters?.GetValueOrDefault("swingStrength") is int s ? s : 5;

        var result = TechnicalIndicators.CalculatePremiumDiscount(candles, swingStrength);

        // A null result from the calculation makes the block invalid.
        if (result == null)
            return new IndicatorResult { IsValid = false };

        var currentPrice = candles[^1].Close;
        string zone;
        // The comparisons are strict, so only a close exactly equal to the equilibrium gets the
        // "Equilibrium" zone.
        if (currentPrice > result.Equilibrium) zone = "Premium";
        else if (currentPrice < result.Equilibrium) zone = "Discount";
        else zone = "Equilibrium";

        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Zone"] = zone,
                ["High"] = result.HighPrice,
                ["Low"] = result.LowPrice,
                ["Equilibrium"] = result.Equilibrium,
                ["Range"] = result.Range
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                [$"PremiumDiscount.High"] = result.HighPrice,
                [$"PremiumDiscount.Low"] = result.LowPrice,
                [$"PremiumDiscount.Equilibrium"] = result.Equilibrium
            },
            Description = $"Zone: {zone} (Eq: {result.Equilibrium:N2})"
        };
    }
}
