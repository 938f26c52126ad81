namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

/// <summary>
/// Bridges observed quotes to the Black–Scholes model. One contract has one
/// observed price at each snapshot -- a two-sided book's mid, or the closing
/// or settlement price -- and this type applies that price, together with
/// the contract's own terms, to produce one implied volatility and one
/// Greek set.
/// </summary>
public static class IranOptionIvCalculator
{
    /// <summary>
    /// Valuates one contract from its bid and ask. Only a two-sided,
    /// uncrossed book is valued: the solver finds the single volatility whose
    /// Black–Scholes value equals the mid, and that volatility is defined for
    /// any price strictly inside the no-arbitrage bounds.
    /// </summary>
    /// <param name="spot">Same-day underlying price.</param>
    /// <param name="strike">Contract strike.</param>
    /// <param name="years">Calendar days until the contract's <c>contract_date</c> / 365.</param>
    /// <param name="bid">Best bid.</param>
    /// <param name="ask">Best ask.</param>
    /// <param name="isCall">True for calls, false for puts.</param>
    /// <param name="settings">Defaults to <see cref="IranOptionPricingSettings.Default"/>.</param>
    public static IranOptionIvResult Compute(
        double spot,
        double strike,
        double years,
        double? bid,
        double? ask,
        bool isCall,
        IranOptionPricingSettings? settings = null)
    {
        var s = settings ?? IranOptionPricingSettings.Default;
        if (!s.IsValid)
        {
            return Excluded(IranOptionIvExclusion.InvalidSettings, s, mid: null);
        }

        if (!Finite(bid) || !Finite(ask))
        {
            return Excluded(IranOptionIvExclusion.NonFiniteInput, s, mid: null);
        }

        // A side that is null, zero or negative counts as absent.
        var hasBid = bid is { } b && b > 0.0;
        var hasAsk = ask is { } a && a > 0.0;

        // An empty book is checked before a one-sided book so that the two are reported with
        // different reasons.
        if (!hasBid && !hasAsk)
        {
            return Excluded(IranOptionIvExclusion.EmptyBook, s, mid: null);
        }

        if (!hasBid || !hasAsk)
        {
            return Excluded(IranOptionIvExclusion.OneSidedBook, s, mid: null);
        }

        // A book where bid equals ask is still accepted, and its mid is that shared price.
        if (bid!.Value > ask!.Value)
        {
            return Excluded(IranOptionIvExclusion.CrossedBook, s, mid: null);
        }

        // For example, a bid of 100 and an ask of 110 give a mid of 105, which is the single price
        // passed to the solver.
        var mid = 0.5 * (bid.Value + ask.Value);

        var (iv, reason) = IranOptionBlackScholes.SolveImpliedVol(
            price: mid,
            spot: spot,
            strike: strike,
            years: years,
            isCall: isCall,
            rate: s.RiskFreeRate,
            dividendYield: s.DividendYield);

        if (iv is not { } sigma)
        {
            return Excluded(reason, s, mid);
        }

        var greeks = IranOptionBlackScholes.Greeks(spot, strike, years, sigma, isCall, s.RiskFreeRate, s.DividendYield);
        // If the solve succeeds but no Greeks can be formed, the whole row is excluded so that IV
        // and Greeks are always set together.
        return greeks is not null
            ? new IranOptionIvResult(sigma, greeks, Mid: mid, Reason: IranOptionIvExclusion.None, Settings: s)
            : Excluded(IranOptionIvExclusion.NonFiniteInput, s, mid);
    }

    /// <summary>
    /// Valuates one contract from the single observed price of this snapshot,
    /// whether it comes from the closing or settlement page.
    /// </summary>
    public static IranOptionIvResult ComputeAtPrice(
        double spot,
        double strike,
        double years,
        double? price,
        bool isCall,
        IranOptionPricingSettings? settings = null)
    {
        var s = settings ?? IranOptionPricingSettings.Default;
        if (!s.IsValid)
        {
            return Excluded(IranOptionIvExclusion.InvalidSettings, s, mid: null);
        }

        if (!Finite(price))
        {
            return Excluded(IranOptionIvExclusion.NonFiniteInput, s, mid: null);
        }

        // A missing or non-positive price is reported as OneSidedBook, the same reason the
        // two-sided path uses.
        if (price is not { } mid || !(mid > 0.0))
        {
            return Excluded(IranOptionIvExclusion.OneSidedBook, s, mid: null);
        }

        var (iv, reason) = IranOptionBlackScholes.SolveImpliedVol(
            price: mid, spot: spot, strike: strike, years: years,
            isCall: isCall, rate: s.RiskFreeRate, dividendYield: s.DividendYield);

        if (iv is not { } sigma)
        {
            return Excluded(reason, s, mid);
        }

        var greeks = IranOptionBlackScholes.Greeks(spot, strike, years, sigma, isCall, s.RiskFreeRate, s.DividendYield);
        return greeks is not null
            ? new IranOptionIvResult(sigma, greeks, Mid: mid, Reason: IranOptionIvExclusion.None, Settings: s)
            : Excluded(IranOptionIvExclusion.NonFiniteInput, s, mid);
    }

    /// <summary>
    /// Null passes this check on purpose; absence is handled as an empty or one-sided book, not as
    /// a non-finite input.
    /// </summary>
    private static bool Finite(double? v) => v is not { } x || double.IsFinite(x);

    private static IranOptionIvResult Excluded(
        IranOptionIvExclusion reason,
        IranOptionPricingSettings s,
        double? mid) =>
        new(ImpliedVol: null, Greeks: null, Mid: mid, Reason: reason, Settings: s);
}
