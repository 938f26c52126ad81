/*
 * Computes option fees for single trades, exercise delivery and whole strategy workspaces under an
 * OptionFeePolicy. It returns null whenever a needed rate, cap, price or quantity is missing or
 * out of range, so an uncomputable fee is never shown as zero. The three totals loop over active
 * legs and call TradeFee or DeliveryFee, and one null leg makes the whole total null. Every result
 * passes through Round.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>کارمزد هر پا و جمع ورود؛ بدون نرخ ورودی خواسته‌شده هزینه فاقد مبنای محاسبه قلمداد می‌گردد.</summary>
public static class OptionFeeCalculator
{
    /// <summary>
    /// Per-contract fee is min(rate × index price, cap × option price) times quantity; e.g. rate
    /// 0.0003, index 60000, cap 0.10, option price 100 gives min(18, 10) = 10, and quantity 2 gives
    /// 20.
    /// </summary>
    public static decimal? TradeFee(
        OptionFeePolicy policy,
        OptionFeeStyle style,
        decimal indexPrice,
        decimal optionPrice,
        decimal quantity)
    {
        ArgumentNullException.ThrowIfNull(policy);
        // RateFor throws when the style's rate is unset; this guard reports such a policy as null
        // instead.
        if (!policy.HasRateFor(style))
            return null;

        // A non-positive quantity also yields null, not zero.
        if (indexPrice <= 0m || quantity <= 0m) return null;
        if (optionPrice < 0m) return null; // Negative option price = bad data

        var raw = Math.Min(policy.RateFor(style) * indexPrice, policy.CapFor(style) * optionPrice);
        return Round(raw * quantity);
    }

    public static decimal? DeliveryFee(
        OptionFeePolicy policy,
        bool isInTheMoney,
        decimal indexPrice,
        decimal intrinsicAtSettlement,
        decimal quantity,
        decimal? legDeliveryRate)
    {
        ArgumentNullException.ThrowIfNull(policy);
        // Returns before any rate or cap is read, so out-of-the-money legs cost 0 even under a
        // policy without delivery settings.
        if (!isInTheMoney)
            return 0m;

        // A leg's own delivery rate overrides the policy rate, but the cap always comes from the
        // policy.
        var effectiveRate = legDeliveryRate ?? policy.DeliveryRate;
        var cap = policy.DeliveryFeeCap;
        if (effectiveRate is null || cap is null)
            return null;

        if (indexPrice <= 0m || quantity <= 0m || intrinsicAtSettlement < 0m) return null;

        // E.g. rate 0.00015 × index 60000 = 9 and cap 0.125 × intrinsic 40 = 5, so 5 per contract.
        var raw = Math.Min(effectiveRate.Value * indexPrice, cap.Value * intrinsicAtSettlement);
        return Round(raw * quantity);
    }

    public static decimal? EntryFeesTotal(
        OptionStrategyWorkspace workspace,
        OptionFeePolicy policy,
        OptionFeeStyle style)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(policy);

        var legs = workspace.ActiveLegs;
        // This check comes first, so an empty workspace costs 0 even with no known underlying
        // price.
        if (legs.Count == 0)
            return 0m;

        if (workspace.UnderlyingPrice <= 0m)
            return null;

        decimal total = 0m;
        foreach (var leg in legs)
        {
            // Premium basis: per-leg entry price when set; else mid or mark.
            var price = leg.HasEntryPrice ? leg.EffectiveEntry
                      : leg.MidPremium > 0m ? leg.MidPremium
                      : leg.Mark;
            var legFee = TradeFee(policy, style, workspace.UnderlyingPrice, price, leg.Quantity);
            if (legFee is null)
                return null;
            total += legFee.Value;
        }

        return Round(total);
    }

    public static decimal? CloseFeesTotal(
        OptionStrategyWorkspace workspace,
        OptionFeePolicy policy,
        OptionFeeStyle style,
        decimal scenarioIndexPrice,
        IReadOnlyList<(OptionWorkspaceLeg Leg, decimal OptionPriceAtScenario)> legOptionPrices)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(policy);
        ArgumentNullException.ThrowIfNull(legOptionPrices);

        var legs = workspace.ActiveLegs;
        if (legs.Count == 0)
            return 0m;

        if (scenarioIndexPrice <= 0m)
            return null;

        // Legs are matched to scenario option prices by symbol (case-insensitive);
        // for a repeated symbol the first price wins.
        var priceBySymbol = legOptionPrices
            .GroupBy(x => x.Leg.Symbol, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().OptionPriceAtScenario, StringComparer.OrdinalIgnoreCase);

        decimal total = 0m;
        foreach (var leg in legs)
        {
            // A leg without a matching scenario price makes the total null; prices for symbols
            // with no active leg are ignored.
            if (!priceBySymbol.TryGetValue(leg.Symbol, out var optionPrice))
                return null;

            var legFee = TradeFee(policy, style, scenarioIndexPrice, optionPrice, leg.Quantity);
            if (legFee is null)
                return null;
            total += legFee.Value;
        }

        return Round(total);
    }

    public static decimal? SettlementFeesTotal(OptionStrategyWorkspace workspace, OptionFeePolicy policy, decimal expirySpot)
    {
        ArgumentNullException.ThrowIfNull(workspace);

        var legs = workspace.ActiveLegs;
        if (legs.Count == 0)
            return 0m;

        // An unknown expiry spot makes the settlement fee uncomputable, not zero.
        if (expirySpot <= 0m)
            return null;

        // Settlement cost starts from the taker-priced entry fees, then adds each leg's delivery
        // fee.
        var entryFeeTaking = EntryFeesTotal(workspace, policy, OptionFeeStyle.Taker);
        if (entryFeeTaking is null)
            return null;

        decimal total = entryFeeTaking.Value;

        foreach (var leg in legs)
        {
            var intrinsicValue = leg.IntrinsicAt(expirySpot);
            var legDeliveryFee = DeliveryFee(
                policy,
                isInTheMoney: intrinsicValue > 0m,
                indexPrice: expirySpot,
                intrinsicAtSettlement: intrinsicValue,
                quantity: leg.Quantity,
                legDeliveryRate: leg.DeliveryFeeRate);

            if (legDeliveryFee is null)
                return null;

            total += legDeliveryFee.Value;
        }

        return Round(total);
    }

    /// <summary>
    /// Eight places, midpoint away from zero: 0.123456785 becomes 0.12345679.
    /// </summary>
    private static decimal Round(decimal v) => Math.Round(v, 8, MidpointRounding.AwayFromZero);
}
