namespace BELVEMEX.AI.Enterprise.Library.Models.Options;
    
/// <summary>
/// Capital employed and returns for an option workspace — the overview panel's arithmetic,
/// as pure functions. "Capital employed" backs the workspace's liabilities with real
/// capital: long premiums paid and the long stock leg are outright cash, while an uncovered
/// short's margin is a cash deposit (its prior stand-in was premium received, which is
/// revenue and mostly already sitting in free cash). Mathematical-yield returns — the
/// PnL over that capital in percent, monthly (30 days), annual simple (365) and
/// annual compound (years held compounded once) — apply whenever capital is usable.
/// Covered-call math (defensive target, max return, amortized put) lives in 
/// <see cref="OptionMath"/>; the fee-aware equivalent is <see cref="OptionEconomicMath"/>.
/// </summary>
/// <param name="Capital">
/// Null when any active leg lacks a usable cash margin (<see cref="OptionCapitalEmployed.MissingMargins"/>)
/// — an estimate would be invented; null whenever capital is not positive.
/// </param>
public sealed record OptionCapitalEmployed(
    decimal? Capital,
    decimal StockCost,
    decimal Margin,
    decimal PremiumPaid,
    decimal PremiumReceived,
    int MissingMargins)
{
    /// <summary>
    /// Whether the workspace has enough real backing to state a return: the capital is
    /// cash-backed (every leg allocated a usable margin), not premium revenue.
    /// </summary>
    public bool IsUsable => Capital is > 0m;
}

/// <summary>
/// A workspace's return broken into horizons, all as fractions of the capital employed
/// (5 % is 0.05), each independently null when its own inputs are unusable — the
/// mathematical-yield reads of the same P&amp;L and the same capital.
/// </summary>
/// <param name="ToExpiry">P&amp;L over the period as a fraction of capital — realized plus projected at expiry over every leg's life.</param>
/// <param name="MonthlySimple"><see cref="ToExpiry"/> × 30 / days — needs at least one day.</param>
/// <param name="AnnualSimple"><see cref="ToExpiry"/> × 365 / days — needs at least one day.</param>
/// <param name="AnnualCompound"><see cref="ToExpiry"/> compounded once over the year (×365 / days) — years held compounded, not monthly compounded; undefined below −100 %; needs at least one day.</param>
public sealed record OptionPeriodReturns(
    decimal? ToExpiry,
    decimal? MonthlySimple,
    decimal? AnnualSimple,
    decimal? AnnualCompound)
{
    /// <summary>No return standable at all — capital not usable.</summary>
    public static OptionPeriodReturns None { get; } = new(null, null, null, null);
}

/// <summary>
/// Entry points of <see cref="OptionCapitalReturns"/>.
/// </summary>
public static class OptionCapitalReturns
{
    /// <summary>Calendar days per month, for the monthly simple return.</summary>
    public const int DaysPerMonth = 30;

    /// <summary>Calendar days per year, for the annual returns and the per-day rates.</summary>
    public const int DaysPerYear = 365;

    /// <summary>
    /// Capital employed and the margin breakdown. Backing is cash: the long stock leg and
    /// every long premium are outright outflows; an uncovered short's margin — allocated
    /// to that specific leg by a persisted settings choice the caller resolves per leg
    /// (<paramref name="marginOf"/>) — is a cash deposit. A leg priced from a position that
    /// lacks a usable margin (null result, or negative) marks the capital unusable rather
    /// than back it with premium revenue.
    /// </summary>
    /// <param name="workspace">The set of hypothetical positions.</param>
    /// <param name="marginOf">A leg's cash margin: its position's existing margin when set, its portfolio baseline otherwise; null when unusable.</param>
    /// <exception cref="ArgumentNullException"><paramref name="workspace"/> or <paramref name="marginOf"/> is null.</exception>
    public static OptionCapitalEmployed Capital(OptionStrategyWorkspace workspace, Func<OptionWorkspaceLeg, decimal?> marginOf)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(marginOf);

        var margin = 0m;
        var paid = 0m;
        var received = 0m;
        var stockCost = 0m;
        var missing = 0;

        if (workspace.Stock is { } stock)
        {
            // Long stock is an outright outflow; a short sale is the mirrored inflow.
            if (stock.Side == Enums.OrderSide.Buy) 
                stockCost += stock.Price * stock.Shares;
            else received += stock.Price * stock.Shares;
        }

        foreach (var leg in workspace.ActiveLegs)
        {
            // The entry is scaled by quantity alone, with no contract multiplier applied here, so
            // entry prices and quantities are taken as already on one common scale.
            var value = leg.EffectiveEntry * leg.Quantity;
            if (leg.Side == Enums.OrderSide.Buy) 
                paid += value;
            else
            {
                received += value;

                // Only short legs need a margin. A null or negative answer from the resolver
                // counts as missing, while a zero margin is accepted as a real deposit.
                if (marginOf(leg) is { } legMargin && legMargin >= 0m) 
                    margin += legMargin;
                else missing++;
            }
        }

        // One leg without a usable margin makes the whole capital null rather than partly backed.
        // Premium received is taken off the outflows: a 100-share long at 50 with a call sold for
        // 200 gives 5,000 − 200 = 4,800, and a negative or zero sum leaves the capital unusable.
        var cashBacking =
            missing == 0 ? stockCost + margin + paid - received : (decimal?)null;

        return new OptionCapitalEmployed(cashBacking, stockCost, margin, paid, received, missing);
    }

    /// <summary>
    /// Mathematical yields of a workspace P&amp;L (realized plus projected at expiry over
    /// its life) against its capital: the period return as a fraction, then the monthly
    /// linear rate, the annual linear rate, and the annual compound rate.
    /// </summary>
    /// <param name="pnl">The workspace P&amp;L over its life.</param>
    /// <param name="capital">The capital employed; unusable capital yields nulls.</param>
    /// <param name="days">The calendar days the horizon spans.</param>
    public static OptionPeriodReturns Returns(decimal pnl, decimal? capital, int days)
    {
        // Zero, negative or missing capital gives no return at all, not even the period one, since
        // the ratio would be meaningless or a division by zero.
        if (capital is not > 0m)
            return OptionPeriodReturns.None;

        var toExpiry = pnl / capital.Value;

        // The period return still stands without a horizon; the rates per month and year need at
        // least one day to divide by.
        if (days <= 0) 
            return new OptionPeriodReturns(toExpiry, null, null, null);

        // Linear scaling: 3 % over 15 days reads as 6 % a month and 73 % a year.
        var monthly = toExpiry * DaysPerMonth / days;
        var annual = toExpiry * DaysPerYear / days;

        // Compounded once over the year (×365 / days) — years held compounded, not
        // monthly compounded; undefined below −100 %, dropped rather than guessed.
        decimal? annualCompound = null;
        if (toExpiry >= -1m)
        {
            // Raises 1 + r to days held as a fraction of the year in double, then subtracts 1: 10
            // % over 73 days is 1.1^5 − 1 ≈ 61.05 %. The −100 % floor keeps the base non-negative;
            // exactly −100 % gives −1.
            var compounded = Math.Pow(1d + (double)toExpiry, DaysPerYear / (double)days) - 1d;

            // Short horizons can blow up the power (a 50 % return over one day is 1.5^365) to
            // infinity or past what decimal can hold, and the cast would then throw; such values
            // stay null instead.
            if (double.IsFinite(compounded) && Math.Abs(compounded) < (double)decimal.MaxValue / 2) 
                annualCompound = (decimal)compounded;
        }

        return new OptionPeriodReturns(toExpiry, monthly, annual, annualCompound);
    }

    /// <summary>
    /// Days from <paramref name="today"/> to the workspace's nearest active-leg expiry —
    /// the horizon of its mathematical yields. Zero when that expiry is today or past, or
    /// when no leg carries a known expiry.
    /// </summary>
    /// <param name="workspace">The set of hypothetical positions; only its active legs count.</param>
    /// <param name="today">The date the horizon is measured from.</param>
    /// <exception cref="ArgumentNullException"><paramref name="workspace"/> is null.</exception>
    public static int DaysToNearestExpiry(OptionStrategyWorkspace workspace, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(workspace);

        // Legs whose expiry is the default date count as having no known expiry and are left out.
        var expiries = (from leg in workspace.ActiveLegs
                let expiry = leg.Expiry
                where expiry != default
                select expiry).ToList();

        // An expiry already past clamps to zero days rather than going negative, which Returns
        // then treats as having no horizon.
        return expiries.Count == 0 
            ? 0 
            : Math.Max(0, expiries.Min().DayNumber - today.DayNumber);
    }

    /// <summary>
    /// The nearest expiry among the workspace's active legs — the date its legs are
    /// priced out against (<see cref="CurveAtNearestExpiry"/>). Null when no leg carries
    /// a known expiry.
    /// </summary>
    /// <param name="workspace">The set of hypothetical positions; only its active legs count.</param>
    /// <exception cref="ArgumentNullException"><paramref name="workspace"/> is null.</exception>
    public static DateOnly? NearestExpiry(OptionStrategyWorkspace workspace)
    {
        ArgumentNullException.ThrowIfNull(workspace);

        var expiries = (from leg in workspace.ActiveLegs
            let expiry = leg.Expiry
            where expiry != default
            select expiry).ToList();

        return expiries.Count == 0 ? null : expiries.Min();
    }
    
    /// <summary>
    /// Whether the stock leg covers the short calls outright: long stock whose share count
    /// is at least every active short call's summed quantity.
    /// </summary>
    /// <param name="workspace">The set of hypothetical positions.</param>
    /// <param name="leg">The leg to test — only a short call can be covered.</param>
    /// <exception cref="ArgumentNullException"><paramref name="workspace"/> or <paramref name="leg"/> is null.</exception>
    public static bool IsCoveredByStock(OptionStrategyWorkspace workspace, OptionWorkspaceLeg leg)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(leg);

        if (leg.Side != Enums.OrderSide.Sell || leg.Type != OptionType.Call)
            return false;

        // Only long stock can cover; a short stock leg or no stock leg means no short call is
        // covered.
        if (workspace.Stock is not { Side: Enums.OrderSide.Buy } stock) 
            return false;

        // The test is over all active short calls together, so a leg is covered only when the
        // stock covers every short call, not just this one. Shares and quantity are compared one
        // to one with no multiplier.
        var shortCalls = workspace.ActiveLegs
            .Where(l => l.Side == Enums.OrderSide.Sell && l.Type == OptionType.Call)
            .Sum(l => l.Quantity);

        return stock.Shares >= shortCalls;
    }
    
    /// <summary>
    /// The whole workspace's expiry profile at its nearest expiry across a spot band:
    /// <paramref name="points"/> evenly spaced spots in [<paramref name="fromSpot"/>,
    /// <paramref name="toSpot"/>] merged with every active leg's strike inside the band
    /// (the payoff kinks live there) — <see cref="OptionProjection"/> at full
    /// progress, the legs' expiry values summing exactly. Null when the workspace has no
    /// usable nearest expiry, the band is degenerate, or a leg is unpriceable at a spot.
    /// </summary>
    /// <param name="workspace">The workspace priced out — only its active legs.</param>
    /// <param name="fromSpot">The lowest spot; must be positive.</param>
    /// <param name="toSpot">The highest spot; must exceed <paramref name="fromSpot"/>.</param>
    /// <param name="points">The evenly spaced spot count; at least two.</param>
    /// <param name="riskFreeRate">Annualized continuously compounded rate applied to every leg's value.</param>
    /// <exception cref="ArgumentNullException"><paramref name="workspace"/> is null.</exception>
    public static IReadOnlyList<OptionPayoffPoint>? CurveAtNearestExpiry(OptionStrategyWorkspace workspace, decimal fromSpot, decimal toSpot, int points, double riskFreeRate)
    {
        ArgumentNullException.ThrowIfNull(workspace);

        // The band needs a positive lower spot, a strictly higher upper spot and at least two
        // points, so the spacing below never divides by zero.
        if (NearestExpiry(workspace) is not { } expiry || fromSpot <= 0m || toSpot <= fromSpot || points < 2)
            return null;

        var spots = new SortedSet<decimal>();

        // Spots are rounded to the cent; the sorted set drops duplicates that rounding produces
        // and keeps the samples in ascending order, as ZeroCrossings and Interpolate expect.
        for (var i = 0; i < points; i++)
            spots.Add(Math.Round(fromSpot + (toSpot - fromSpot) * i / (points - 1), 2));

        foreach (var leg in workspace.ActiveLegs)
        {
            // Strikes strictly inside the band are added so each kink of the payoff is sampled
            // exactly; strikes at the ends are already there as band edges.
            if (leg.Strike > fromSpot && leg.Strike < toSpot) 
                spots.Add(leg.Strike);
        }

        var samples = new List<OptionPayoffPoint>(spots.Count);

        foreach (var spot in spots)
        {
            // A progress of 1 prices every leg at expiry. Any spot where a leg cannot be priced
            // voids the whole curve rather than leaving a gap in it.
            if (OptionProjection.Project(workspace, expiry, spot, 1d, null, 
                    null, OptionFeeStyle.Taker, riskFreeRate).Pnl is not { } pnl)
                return null;

            samples.Add(new OptionPayoffPoint(spot, pnl));
        }

        return samples;
    }

    /// <summary>
    /// Spots where a curve's profit crosses zero, rounded to the dollar: exact zeros where a
    /// sample lands on the line, each sign change linearly interpolated between its points.
    /// The break-even spots drawn on the payoff curve.
    /// </summary>
    /// <param name="curve">Samples in ascending spot order — <see cref="CurveAtNearestExpiry"/>'s or a painted curve's.</param>
    /// <exception cref="ArgumentNullException"><paramref name="curve"/> is null.</exception>
    public static IReadOnlyList<decimal> ZeroCrossings(IReadOnlyList<OptionPayoffPoint> curve)
    {
        ArgumentNullException.ThrowIfNull(curve);

        var crossings = new List<decimal>();

        for (var i = 1; i < curve.Count; i++)
        {
            var (from, to) = (curve[i - 1], curve[i]);

            // A sample exactly on the line is itself a break-even spot — reported once,
            // even when neighbouring samples straddle it.
            if (from.Profit == 0m)
            {
                // The previous pair may already have reported this spot, when its interpolated
                // crossing rounded to the same value.
                if (crossings.Count == 0 || crossings[^1] != from.Spot)
                    crossings.Add(from.Spot);

                continue;
            }

            // A pair with no sign change has no crossing. When the later sample is exactly zero it
            // is reported on the next step as its own spot, so it is not counted twice. A zero in
            // the last sample is never reported.
            if (Math.Sign(from.Profit) == Math.Sign(to.Profit) || to.Profit == 0m)
                continue;

            // Straight-line solve between the two samples: profit −50 at 100 and +150 at 104
            // crosses at 100 + 4 × 50 / 200 = 101.
            var cross = from.Spot + (to.Spot - from.Spot) * (0m - from.Profit) / (to.Profit - from.Profit);
            // Interpolated crossings are rounded to whole dollars, while exact zeros keep the
            // sample's own spot.
            crossings.Add(Math.Round(cross, 0));
        }

        return crossings;
    }
    
    /// <summary>
    /// The curve's profit at <paramref name="spot"/>, linearly interpolated between its
    /// samples; null when the spot lies outside the sampled band or the curve is empty —
    /// never a guess beyond it. The read behind the payoff chart's hover marker.
    /// </summary>
    /// <param name="curve">Samples in ascending spot order — a painted curve's.</param>
    /// <param name="spot">The spot read off.</param>
    /// <exception cref="ArgumentNullException"><paramref name="curve"/> is null.</exception>
    public static decimal? Interpolate(IReadOnlyList<OptionPayoffPoint> curve, decimal spot)
    {
        ArgumentNullException.ThrowIfNull(curve);

        if (curve.Count == 0 || spot < curve[0].Spot || spot > curve[^1].Spot)
            return null;

        for (var i = 1; i < curve.Count; i++)
        {
            var (from, to) = (curve[i - 1], curve[i]);

            // The first sample at or above the spot brackets it. Two samples at the same spot
            // return the later profit, so there is no division by zero.
            if (spot <= to.Spot)
                return to.Spot == from.Spot
                    ? to.Profit
                    : from.Profit + (to.Profit - from.Profit) * (spot - from.Spot) / (to.Spot - from.Spot);
        }

        // Reached only for a single-sample curve, where the range check has already pinned the
        // spot to that sample.
        return curve[^1].Profit;
    }
}
