using System;
using System.Collections.Generic;
using System.Linq;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// <b>One-expiry strategy math</b> (pure payoff algebra).
///
/// <para>
/// A strategy's <b>P&amp;L at a single expiration</b> is a piecewise-linear function of the
/// underlying price S_T whose kinks sit at the strikes only: every option leg is linear on
/// each side of its strike and a stock leg is linear everywhere.
/// Max profit/loss, breakevens, risk/reward and the chart are computed without any
/// pricing engine or network dependency.
/// </para>
///
/// <para>
/// <b>Max profit / max loss</b> — the P&amp;L is evaluated at zero and at every strike.
/// Between those knots the curve is linear, so its extrema over [0, top strike] sit at the knots.
/// Beyond the top strike the curve follows <see cref="SlopeAbove"/>: a positive slope makes
/// the profit unbounded, a negative slope makes the loss unbounded.
/// </para>
/// </summary>
public static class OptionStrategyMath
{
    /// <summary>
    /// Chart window margin. 0.15 = 15 %.
    /// </summary>
    private static readonly decimal ChartPadding = 0.15m;

    /// <summary>
    /// Forward P&amp;L per coin at underlying <paramref name="spot"/>.
    /// </summary>
    public static decimal PayoffAt(OptionStrategyPlan plan, decimal spot)
    {
        ArgumentNullException.ThrowIfNull(plan);
        decimal total = 0m;
        foreach (var leg in plan.Legs)
            total += leg.PayoffAt(spot);
        if (plan.Stock is { } stock)
            total += stock.PayoffAt(spot);
        return total;
    }

    /// <summary>
    /// Slope of the total P&amp;L above the highest strike: signed call quantities plus the
    /// stock delta. Positive → profit unbounded on the upside, negative → loss unbounded on the upside.
    /// </summary>
    public static decimal SlopeAbove(OptionStrategyPlan plan) =>
        plan.Legs.Where(l => l.Type == OptionType.Call)
             .Sum(l => (decimal)l.Sign * l.Quantity) +
        (plan.Stock?.Delta ?? 0m);

    /// <summary>
    /// Slope of the total P&amp;L below the lowest strike, measured as the P&amp;L change per unit
    /// fall of the underlying for puts, plus the stock delta.
    /// </summary>
    public static decimal SlopeBelow(OptionStrategyPlan plan) =>
        plan.Legs.Where(l => l.Type == OptionType.Put)
             .Sum(l => (decimal)(-l.Sign) * l.Quantity) +
        (plan.Stock?.Delta ?? 0m);

    /// <summary>
    /// Compute and return the full <see cref="OptionStrategyMetrics"/> for a
    /// structure: net debit, legging cost, net greeks, max profit/loss, breakevens,
    /// risk/reward, probability of profit and the chart curve.
    /// <para>Strategies without legs or with legs on different expirations get no payoff
    /// metrics, only the net debit and greeks plus a caveat.</para>
    /// <para><paramref name="callDeltasByStrike"/> (strike → call delta) feeds the
    /// probability-of-profit estimate; it is <c>null</c> when that input is missing.
    /// </para></summary>
    public static OptionStrategyMetrics Compute(
        OptionStrategyPlan plan,
        IReadOnlyDictionary<decimal, decimal>? callDeltasByStrike = null)
    {
        ArgumentNullException.ThrowIfNull(plan);
        decimal stockCost = plan.Stock?.SignedEntryCost ?? 0m;
        decimal netDebit = plan.Legs.Sum(l => l.SignedCost) + stockCost;
        decimal midDebit = plan.Legs.Sum(l => l.SignedMidCost) + stockCost;
        // The gap between fill-priced cost and mid-priced cost, always non-negative whichever side
        // is larger.
        decimal slippage = Math.Abs(netDebit - midDebit);
        var greeks = (Delta: plan.Legs.Sum(l => (decimal)l.Sign * l.Delta * l.Quantity) + (plan.Stock?.Delta ?? 0m),
                      Gamma: plan.Legs.Sum(l => (decimal)l.Sign * l.Gamma * l.Quantity),
                      Vega: plan.Legs.Sum(l => (decimal)l.Sign * l.Vega * l.Quantity),
                      Theta: plan.Legs.Sum(l => (decimal)l.Sign * l.Theta * l.Quantity));

        var empty = new OptionStrategyMetrics {
            NetDebit = Round2(netDebit),
            NetDebitMid = Round2(midDebit),
            LeggingCostUsd = Round2(slippage),
            NetDelta = greeks.Delta, NetGamma = greeks.Gamma,
            NetVega = greeks.Vega, NetTheta = greeks.Theta,
        };
        // With no legs there are no knots, and values.Max would throw on an empty list.
        if (plan.Legs.Count == 0)
            return empty with { IsPayoffValid = false, Caveat = "ساختار پایی ندارد." };
        if (!plan.IsSingleExpiry)
        {
            // The P&L payoff at expiration is undefined when two legs expire on different dates: at the near expiry the
            // far leg still has extrinsic value that the chart cannot price. Net debit and greeks still apply — the
            // payoff, the breakevens and the chart are suppressed.
            return empty with
            {
                IsPayoffValid = false,
                Caveat = "پاهای این ساختار سررسید متفاوت دارند — سود/زیان سررسید، سربه‌سر و نمودار محاسبه نمی‌شوند، چون در سررسید " +
                         "پای نزدیک، پای دور هنوز ارزش زمانی دارد و قیمت‌گذاری‌اش نیازمند مدل است. خالص پرداختی و یونانی‌ها معتبرند.",
            };
        }

        decimal slopeAbove = SlopeAbove(plan);
        decimal slopeBelow = SlopeBelow(plan);

        IReadOnlyList<decimal> knots = KnotsOf(plan);
        var values = knots.Select(k => PayoffAt(plan, k)).ToList();
        // Above the top strike the curve grows without bound when slopeAbove is positive, so there
        // is no finite maximum. Otherwise the extreme lies at a knot, and clamping at zero reports
        // a never-profitable plan as 0 rather than negative.
        decimal? maxProfit = slopeAbove > 0m ? null : Math.Max(0m, values.Max());
        // Mirror rule: a negative upside slope means unbounded loss. Below the lowest strike the
        // curve ends at the zero knot, so the downside loss is always bounded by the values
        // already sampled.
        decimal? maxLoss = slopeAbove < 0m ? null : Math.Max(0m, -values.Min());

        IReadOnlyList<decimal> breakEvens = BreakEvens(plan, knots, values, slopeAbove);
        IReadOnlyList<OptionPayoffPoint> curve = BuildCurve(plan, knots, breakEvens);
        // A ratio exists only when both sides are finite and positive; a zero loss would otherwise
        // divide by zero.
        decimal? rr = maxProfit is { } p && maxLoss is { } l && p > 0m && l > 0m
            ? Round2(p / l)
            : null;
        decimal? pop = EstimateProbabilityOfProfit(plan, breakEvens, callDeltasByStrike);

        string? caveat = null;
        // Unbounded loss takes priority: when both slopes point the same way only one caveat fits,
        // and losing without limit matters more.
        if (maxLoss is null) caveat = "زیان این ساختار سمت بالا کران‌دار نیست — یک پای فروش پوشش‌نداده دارد.";
        else if (maxProfit is null) caveat = "سود این ساختار سمت بالا کران‌دار نیست.";

        return empty with
        {
            MaxProfit = maxProfit is { } mp ? Round2(mp) : null,
            MaxLoss = maxLoss is { } ml ? Round2(ml) : null,
            LossAtZero = Round2(Math.Max(0m, -PayoffAt(plan, 0m))),
            BreakEvens = breakEvens,
            RiskRewardRatio = rr,
            ProbabilityOfProfit = pop,
            SlopeAbove = slopeAbove,
            SlopeBelow = slopeBelow,
            Curve = curve,
            IsPayoffValid = true,
            Caveat = caveat,
        };
    }

    private static IReadOnlyList<decimal> KnotsOf(OptionStrategyPlan plan)
    {
        // Zero is always a knot so the segment between zero and the lowest strike is sampled,
        // which gives the full downside range.
        var set = new SortedSet<decimal> { 0m };
        foreach (var leg in plan.Legs)
            set.Add(leg.Strike);
        return set.ToList();
    }

    private static IReadOnlyList<decimal> BreakEvens(
        OptionStrategyPlan plan,
        IReadOnlyList<decimal> knots,
        IReadOnlyList<decimal> values,
        decimal slopeAbove)
    {
        var crossings = new List<decimal>();
        // exact crossings at each knot (values[0] is at the zero knot)
        for (int i = 0; i < knots.Count; i++)
        {
            decimal v = values[i];
            if (v == 0m) { crossings.Add(knots[i]); continue; }
            if (i == knots.Count - 1) break;   // last segment crossing happens on the right tail, handled below
            decimal p = values[i];
            decimal q = values[i + 1];
            decimal lo = knots[i]; decimal hi = knots[i + 1];
            // always linear within [lo, hi] regardless of leg mix, so the interpolation is exact.
            if (q != 0m && Math.Sign(p) != Math.Sign(q))
            {
                // v(x) = p + (q − p)·(x − lo)/(hi − lo) = 0 → x = lo + (hi − lo)·(−p)/(q − p)
                decimal x = lo + ((hi - lo) * ((-p) / (q - p)));
                crossings.Add(x);
            }
        }
        // top tail, only present when the right side of the chain still has a non-zero slope.
        if (slopeAbove != 0m)
        {
            decimal last = knots[^1];
            decimal vLast = values[^1];
            if (vLast != 0m)
            {
                // Extends the last knot along the upside slope to where P&L reaches zero: with
                // last = 120, vLast = −5 and slope 1, the crossing is 125. Only crossings to the
                // right of the last knot are kept, since the left side is covered by the segment
                // scan.
                decimal x = last - (vLast / slopeAbove);
                if (x > last) crossings.Add(x);
            }
        }
        // Rounding before Distinct merges crossings that differ only past the second decimal, such
        // as an exact knot hit and an interpolated one.
        return crossings.Select(Round2).Distinct().OrderBy(r => r).ToList();
    }

    private static IReadOnlyList<OptionPayoffPoint> BuildCurve(
        OptionStrategyPlan plan,
        IReadOnlyList<decimal> knots,
        IReadOnlyList<decimal> breakEvens)
    {
        // chart must include every strike + breakeven for the exit-dots to land on the axis with their labels intact.
        var all = plan.Legs.Select(l => l.Strike).Distinct().OrderBy(s => s).ToList();
        if (all.Count == 0) return Array.Empty<OptionPayoffPoint>();
        decimal lo = Math.Min(all[0], plan.UnderlyingPrice > 0m ? plan.UnderlyingPrice : all[0]);
        decimal hi = Math.Max(all[^1], plan.UnderlyingPrice > 0m ? plan.UnderlyingPrice : all[^1]);
        // Window starts 15 % below the lower of the lowest strike and spot; breakevens further out
        // widen it to 7.5 % beyond themselves.
        decimal windowLow = lo * 0.85m;     // 15 % below spot/lowest-strike — room for bearish wings
        decimal windowHigh = hi * 1.15m;    // 15 % above to see the floor on breakout
        // break-evens outside the default padding shift the chart window out so they get a screen coordinate.
        foreach (decimal be in breakEvens) { if (be < windowLow) windowLow = be * 0.925m; if (be > windowHigh) windowHigh = be * 1.075m; }
        // A negative breakeven can push the window below zero, and prices below zero are not
        // meaningful for the underlying.
        if (windowLow < 0m) windowLow = 0m;
        var xs = new SortedSet<decimal> { windowLow, windowHigh };
        // Only points strictly inside the window are added, so the two edge points stay unique and
        // the set stays sorted for drawing.
        foreach (decimal k in knots.Concat(breakEvens)) if (k > windowLow && k < windowHigh) xs.Add(k);
        return xs.Select(x => new OptionPayoffPoint(x, Round2(PayoffAt(plan, x)))).ToList();
    }

    /// <summary>
    /// Approximate probability of profit from call deltas, used as a stand-in for
    /// <c>P(S_T &gt; b)</c> and linearly interpolated between strikes.
    /// <para>For every profitable band between breakevens (and the tails below the lowest
    /// and above the highest breakeven) the probability mass of the band is added.
    /// Fewer than two usable strikes in <paramref name="callDeltasByStrike"/> → null.</para>
    /// </summary>
    internal static decimal? EstimateProbabilityOfProfit(
        OptionStrategyPlan plan,
        IReadOnlyList<decimal> breakEvens,
        IReadOnlyDictionary<decimal, decimal>? callDeltasByStrike)
    {
        if (callDeltasByStrike is null || callDeltasByStrike.Count < 2) return null;

        // (strike, p_above) pairs sorted by strike, clamped to [0, 1]; prices outside the
        // chain take the value of the nearest end.
        var curve = callDeltasByStrike
            .Where(kv => kv.Key > 0m)
            .OrderBy(kv => kv.Key)
            .Select(kv => (Strike: kv.Key, P: Math.Clamp(Math.Abs(kv.Value), 0m, 1m)))
            .ToList();
        if (curve.Count < 2) return null;

        decimal Above(decimal price)
        {
            if (price <= curve[0].Strike) return curve[0].P;
            if (price >= curve[^1].Strike) return curve[^1].P;
            for (int i = 1; i < curve.Count; i++)
            {
                if (price <= curve[i].Strike) {
                    var (lo, plo) = curve[i - 1]; var (hi, phi) = curve[i];
                    // Linear interpolation between the two bracketing strikes; equal strikes
                    // cannot occur after sorting distinct dictionary keys, so the hi == lo guard
                    // only protects the division. Example: strikes 100 (0.60) and 110 (0.40),
                    // price 105 gives 0.50.
                    return hi == lo ? phi : Math.Clamp(plo + ((phi - plo) * (price - lo) / (hi - lo)), 0m, 1m);
                }
            }
            return curve[^1].P;
        }

        if (breakEvens.Count == 0)
        {
            // no breakevens: the P&L keeps one sign, so its value at spot decides between 1 and 0.
            decimal spot = plan.UnderlyingPrice > 0m ? plan.UnderlyingPrice : plan.Legs[0].Strike;
            return PayoffAt(plan, spot) > 0m ? 1m : 0m;
        }

        var bs = breakEvens.OrderBy(b => b).ToList();
        decimal total = 0m;
        // band below the lowest breakeven, the down-side tail.
        if (PayoffAt(plan, bs[0] / 2m <= 0m ? decimal.Zero : bs[0] / 2m) > 0m)
            total += 1m - Above(bs[0]);
        for (int i = 0; i < bs.Count - 1; i++)
        {
            decimal mid = (bs[i] + bs[i + 1]) / 2m;
            // Each profitable band contributes P(S above lower edge) minus P(S above upper edge);
            // Max with zero absorbs deltas that are not monotonic in strike.
            if (PayoffAt(plan, mid) > 0m) total += Math.Max(0m, Above(bs[i]) - Above(bs[i + 1]));
        }
        // band above the highest breakeven, the up-side tail.
        decimal last = bs[^1];
        // Samples a point safely past the highest breakeven; the +1 keeps the probe above it even
        // when the breakeven is zero.
        if (PayoffAt(plan, last * 1.25m + 1m) > 0m) total += Above(last);
        return Math.Clamp(total, 0m, 1m);
    }

    private static decimal Round2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
}
