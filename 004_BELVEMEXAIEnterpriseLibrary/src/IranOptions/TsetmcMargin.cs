namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

using System;
using System.Collections.Generic;
using System.Linq;

public static class TsetmcMargin
{
    public const int MaxShortUnits = 12;

    private const long MaxSearchLeaves = 2000000L;

    public static TsetmcShortMargin Short(
        bool isCall, decimal underlying, decimal strike, decimal premium,
        decimal contractSize, TsetmcMarginRules rules)
    {
        ArgumentNullException.ThrowIfNull(rules);
        if (!rules.IsValid)
        {
            throw new ArgumentException("The margin coefficients are out of range.", nameof(rules));
        }
        if (underlying <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(underlying), underlying, "The underlying's price must be positive.");
        }
        if (strike <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(strike), strike, "The strike must be positive.");
        }
        if (premium < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(premium), premium, "The premium cannot be negative.");
        }
        if (contractSize <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(contractSize), contractSize, "The contract size must be positive.");
        }

        // The out-of-the-money amount lowers the variable part; the floor is
        // B times the underlying for a call and B times the strike for a put.
        var moneyInOption = isCall
            ? Math.Max(strike - underlying, 0)
            : Math.Max(underlying - strike, 0);
        // e.g. A = 0.2, underlying 10000, strike 11000 call, contract size 1000: (2000 − 1000) ×
        // 1000 = 1000000 before the floor.
        var variable = (rules.A * underlying - moneyInOption) * contractSize;
        var floor = rules.B * (isCall ? underlying : strike) * contractSize;

        return new TsetmcShortMargin(
            isCall,
            variable,
            floor,
            RoundUp(Math.Max(variable, floor), rules.RoundingRial),
            premium * contractSize);
    }

    public static decimal RoundUp(decimal amount, decimal step)
    {
        if (step <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(step), step, "The rounding step must be positive.");
        }

        // Always moves up one whole step, even when amount is already a multiple: with step 1000,
        // both 4500 and 5000 give 5000 plus 1000 = 6000 for the latter, 5000 for the former.
        return (Math.Floor(amount / step) + 1) * step;
    }

    public static TsetmcStructureMargin Structure(
        IReadOnlyList<TsetmcMarginLeg> legs,
        decimal underlying,
        decimal contractSize,
        decimal coveringStockContracts,
        TsetmcMarginRules rules)
    {
        ArgumentNullException.ThrowIfNull(legs);

        // Legs with zero or negative contracts are ignored throughout; a duplicate Key makes
        // ToDictionary throw.
        var shorts = legs.Where(l => l.IsShort && l.Contracts > 0).ToList();
        var naked = shorts.ToDictionary(
            l => l.Key,
            l => Short(l.IsCall, underlying, l.Strike, l.Premium, contractSize, rules),
            StringComparer.Ordinal);
        var premiumOnly = shorts.Sum(l => l.Premium * contractSize * l.Contracts);
        // The naked total over every written leg, butterfly legs included, reported beside the
        // combined figure for comparison.
        var ifEveryShortNaked = shorts.Sum(l => naked[l.Key].PerContract * l.Contracts);

        var parts = new List<TsetmcMarginPart>();

        // Butterflies are priced first; what they take is no longer left
        // for the pairing below.
        var left = legs.Select(l => l.Contracts > 0 ? l.Contracts : 0m).ToArray();
        Butterflies(legs, left, contractSize, parts);

        var leftIdx = Enumerable.Range(0, legs.Count).Where(i => left[i] > 0).ToList();
        var shortIdx = leftIdx.Where(i => legs[i].IsShort).ToList();
        var complete = false;
        if (shortIdx.Count > 0)
        {
            // Only whole stock contracts cover a call; a negative or zero amount means no cover.
            var coveringStock = coveringStockContracts > 0 ? Math.Floor(coveringStockContracts) : 0m;
            var unit = CommonUnit(leftIdx.Select(i => left[i]).Append(coveringStock));
            var stockUnits = unit == null ? 0 : coveringStock / unit.Value;
            // decimal.MaxValue when there is no unit, so the MaxShortUnits test fails and Pair is
            // never called with a null unit.
            var shortUnits = unit == null ? decimal.MaxValue : shortIdx.Sum(i => left[i] / unit.Value);

            // Pair runs only with a unit and at most MaxShortUnits written units; on false it has
            // added no parts, because it returns before adding any.
            var covered = unit != null && shortUnits <= MaxShortUnits && Pair(
                legs, left, shortIdx, leftIdx.Where(i => !legs[i].IsShort).ToList(),
                unit.Value, stockUnits, contractSize, naked, parts);
            if (!covered)
            {
                // More than MaxShortUnits, no common unit, or a search too
                // large: fall back to stock cover, then naked margin.
                complete = true;
                // left still holds what Butterflies did not take, so the fallback prices only
                // those contracts.
                CoverThenNaked(legs, left, shortIdx, coveringStock, naked, parts);
            }
        }

        // Same rule, same pledge: one position, one amount.
        var merged = parts
            .GroupBy(p => (p.Rule, p.ShortKey, p.WithKey))
            .Select(g => new TsetmcMarginPart(g.Key.Rule, g.Key.ShortKey, g.Key.WithKey, g.Sum(p => p.Contracts), g.Sum(p => p.Amount)))
            .ToList();
        var complex = merged.Sum(p => p.Amount);
        // The amount charged to each written leg, including what was charged to it as the
        // expensive side of a call/put pair.
        var shortOf = shorts.ToDictionary(
            l => l.Key, l => merged.Where(p => p.ShortKey == l.Key).Sum(p => p.Amount),
            StringComparer.Ordinal);

        return new TsetmcStructureMargin(
            complex,
            ifEveryShortNaked,
            premiumOnly,
            complex * rules.MaintenanceRatio,
            merged,
            naked,
            shortOf,
            complete);
    }

    /// <summary>
    ///  Prices every complete butterfly — three equally spaced strikes of the
    ///  same expiry and right, each strike all bought or all written, with net
    ///  contracts k, −2k, k.  A long butterfly's written middle carries no
    ///  margin; a short butterfly is charged the wing width per unit, shared
    ///  by the written wings in proportion to their contracts.  The legs of
    ///  a priced butterfly are taken out of what is left.
    /// </summary>
    private static void Butterflies(
        IReadOnlyList<TsetmcMarginLeg> legs, decimal[] left, decimal contractSize,
        List<TsetmcMarginPart> parts)
    {
        // Groups by expiry and right; only a group with exactly three distinct strikes can be a
        // butterfly.
        foreach (var fly in Enumerable.Range(0, legs.Count).Where(i => left[i] > 0)
                                      .GroupBy(i => (legs[i].Expiry, legs[i].IsCall)))
        {
            var byStrike = fly.GroupBy(i => legs[i].Strike).OrderBy(g => g.Key).ToList();
            if (byStrike.Count != 3)
            {
                continue;
            }
            if (byStrike.Any(g => g.Select(i => legs[i].IsShort).Distinct().Count() != 1))
            {
                // A strike both bought and written is no butterfly.
                continue;
            }

            decimal x1 = byStrike[0].Key, x2 = byStrike[1].Key, x3 = byStrike[2].Key;
            if (x2 - x1 != x3 - x2)
            {
                continue;
            }

            // Net contracts per strike, written ones counted negative.
            var net = byStrike.Select(g => g.Sum(i => legs[i].IsShort ? -left[i] : left[i])).ToArray();
            var units = net[0];
            // Requires k, −2k, k with the same k; e.g. 2 bought at 100, 4 written at 110, 2 bought
            // at 120 gives units 2 and a long butterfly.
            if (units == 0 || net[2] != units || net[1] != -2 * units)
            {
                continue;
            }

            if (units > 0)
            {
                foreach (var middle in byStrike[1])
                {
                    parts.Add(new TsetmcMarginPart(TsetmcMarginRule.LongButterfly, legs[middle].Key, null, left[middle], 0));
                }
            }
            else
            {
                // units is negative here, so -units is the positive count; wing width 10, contract
                // size 1000 and 2 units give 20000, split over the written wings by contracts.
                var amount = (x2 - x1) * contractSize * -units;
                var wings = byStrike[0].Concat(byStrike[2]).ToList();
                var wingContracts = wings.Sum(i => left[i]);
                foreach (var wing in wings)
                {
                    parts.Add(new TsetmcMarginPart(
                        TsetmcMarginRule.ShortButterfly,
                        legs[wing].Key,
                        null,
                        left[wing],
                        amount * left[wing] / wingContracts));
                }
            }

            // Every leg of the group is taken, so none is priced again by Pair or the fallback.
            foreach (var each in fly)
            {
                left[each] = 0;
            }
        }
    }

    private static decimal? CommonUnit(IEnumerable<decimal> counts)
    {
        long common = 0;
        foreach (var count in counts)
        {
            if (count <= 0)
            {
                continue;
            }
            // Fractional counts have no common unit and counts above long.MaxValue / 2 are refused
            // before the cast; either sends the caller to the fallback.
            if (count != Math.Floor(count) || count > long.MaxValue / 2)
            {
                return null;
            }
            var a = (long)count;
            var b = common;
            // Euclid's algorithm; common ends as the greatest common divisor of all positive
            // counts, e.g. 4, 6 and 10 stock contracts give a unit of 2.
            while (b != 0) { (a, b) = (b, a % b); }
            common = a;
        }

        // Null when every count was zero or negative, which the caller treats like a missing unit.
        return common <= 0 ? null : common;
    }

    /// <summary>
    ///  Prices the written legs unit by unit with a bounded search: each unit
    ///  is paired with a bought leg of the same right and expiry, covered by
    ///  stock (calls only), or charged its naked margin.  Naked units may
    ///  then pair a written call with a written put.  Returns false when the
    ///  search would exceed MaxSearchLeaves.
    /// </summary>
    private static bool Pair(
        IReadOnlyList<TsetmcMarginLeg> legs, decimal[] left, List<int> shortIdx, List<int> longIdx,
        decimal unit, decimal stockUnits, decimal contractSize,
        IReadOnlyDictionary<string, TsetmcShortMargin> naked, List<TsetmcMarginPart> parts)
    {
        var options = new Dictionary<int, List<Option>>();
        long candidatesSoFar = 1;

        foreach (var si in shortIdx)
        {
            var leg = legs[si];
            var list = new List<Option>();
            foreach (var li in longIdx.Where(l => legs[l].IsCall == leg.IsCall && legs[l].Expiry == leg.Expiry))
            {
                var width = leg.IsCall
                    ? legs[li].Strike - leg.Strike
                    : leg.Strike - legs[li].Strike;
                // A bought leg at the same or a better strike bounds the loss, so the debit spread
                // carries no margin; otherwise the strike gap per unit is charged.
                list.Add(width <= 0
                    ? new Option(Choice.Pair, li, 0, TsetmcMarginRule.DebitSpread)
                    : new Option(Choice.Pair, li, width * contractSize * unit, TsetmcMarginRule.CreditSpread));
            }

            // Cover is offered only while stock units exist; the search itself also checks
            // stockLeft, since several calls share the stock.
            if (leg.IsCall && stockUnits > 0)
            {
                list.Add(new Option(Choice.Cover, -1, 0, TsetmcMarginRule.CoveredCall));
            }
            list.Add(new Option(Choice.Naked, -1, naked[leg.Key].PerContract * unit, TsetmcMarginRule.Naked));

            // Sorted by cost per unit so the search meets the cheaper options first; together with
            // the non-decreasing pick index this fixes the order of combinations.
            options[si] = list.OrderBy(o => o.CostPerUnit).ToList();

            // Multisets of size left/unit over the options; refuse before
            // the search grows past MaxSearchLeaves.
            var units = (int)(left[si] / unit);
            // checked so an overflowing product throws instead of wrapping to a small number that
            // would pass the limit test.
            candidatesSoFar = checked(candidatesSoFar *
                Multisets(options[si].Count, units));
            if (candidatesSoFar > MaxSearchLeaves)
            {
                return false;
            }
        }

        // One entry per unit of each written leg, e.g. 3 contracts with unit 1 become three
        // entries.
        var sequence = shortIdx.SelectMany(s => Enumerable.Repeat(s, (int)(left[s] / unit))).ToArray();
        var longLeft = longIdx.ToDictionary(l => l, l => left[l] / unit);
        var picked = new int[sequence.Length];
        var best = (Cost: decimal.MaxValue, Picked: Array.Empty<int>(), Straddles: new List<(int, int, decimal)>());
        var stockLeft = stockUnits;

        void Search(int at, decimal cost)
        {
            if (at == sequence.Length)
            {
                // What pairing the naked calls with naked puts saves is
                // taken off the cost of this choice.
                var counts = new Dictionary<int, decimal>();
                for (var i = 0; i < picked.Length; i++)
                {
                    if (options[sequence[i]][picked[i]].Choice == Choice.Naked)
                    {
                        counts[sequence[i]] = counts.GetValueOrDefault(sequence[i]) + 1;
                    }
                }
                var priced = Straddles(legs, counts, naked, unit);
                // The call/put saving is applied at each leaf, so a choice with a higher raw cost
                // can still win when it leaves more legs naked to pair.
                var total = cost - priced.Sum;
                if (total < best.Cost)
                {
                    best = (total, (int[])picked.Clone(), priced.Pairs);
                }
                return;
            }

            var s = sequence[at];
            // Units of one written leg sit next to each other in sequence, so each unit may only
            // pick an option at or after its predecessor's; each multiset of choices is then
            // visited once instead of once per ordering.
            var from = at > 0 && sequence[at - 1] == s ? picked[at - 1] : 0;
            var list = options[s];
            for (var i = from; i < list.Count; i++)
            {
                var option = list[i];
                if (option.Choice == Choice.Pair && longLeft[option.Long] < 1)
                {
                    continue;
                }
                if (option.Choice == Choice.Cover && stockLeft < 1)
                {
                    continue;
                }

                if (option.Choice == Choice.Pair) longLeft[option.Long] -= 1;
                if (option.Choice == Choice.Cover) stockLeft -= 1;
                picked[at] = i;
                Search(at + 1, cost + option.CostPerUnit);
                if (option.Choice == Choice.Pair) longLeft[option.Long] += 1;
                if (option.Choice == Choice.Cover) stockLeft += 1;
            }
        }

        Search(0, 0);

        // Each call/put pair: the leg with the higher margin is charged its
        // margin, the other leg its contract value.
        var straddled = new Dictionary<int, decimal>();
        foreach (var (short1, short2, per) in best.Straddles)
        {
            var a = naked[legs[short1].Key];
            var b = naked[legs[short2].Key];
            // On equal margins short1, the call, is the expensive leg and short2 the cheap one,
            // matching the tie rule used in Straddles.
            var cheap = a.PerContract >= b.PerContract ? short2 : short1;
            var expensive = cheap == short1 ? short2 : short1;
            var lots = per * unit;
            parts.Add(new TsetmcMarginPart(
                TsetmcMarginRule.StraddleStrangle,
                legs[expensive].Key,
                legs[cheap].Key,
                lots,
                naked[legs[expensive].Key].PerContract * lots));
            parts.Add(new TsetmcMarginPart(
                TsetmcMarginRule.StraddleStrangle,
                legs[cheap].Key,
                legs[expensive].Key,
                lots,
                naked[legs[cheap].Key].ContractValue * lots));
            straddled[short1] = straddled.GetValueOrDefault(short1) + per;
            straddled[short2] = straddled.GetValueOrDefault(short2) + per;
        }

        for (var i = 0; i < sequence.Length; i++)
        {
            var s = sequence[i];
            var option = options[s][best.Picked[i]];
            // straddled counts units already charged by a pair; each such naked unit is skipped
            // once so it is not charged twice.
            if (option.Choice == Choice.Naked && straddled.GetValueOrDefault(s) >= 1)
            {
                // Already charged as part of a call/put pair.
                straddled[s]--;
                continue;
            }
            parts.Add(new TsetmcMarginPart(
                option.Rule,
                legs[s].Key,
                option.Choice == Choice.Pair ? legs[option.Long].Key : null,
                unit,
                option.CostPerUnit));
        }

        return true;
    }

    /// <summary>
    ///  Pairs naked written calls with naked written puts of the same expiry
    ///  whose strike is not above the call's.  A pair saves the base of the
    ///  leg with the lower margin; the largest savings are taken first and
    ///  no unit is used twice.  Returns the total saving and the pairs.
    /// </summary>
    private static (decimal Sum, List<(int Short1, int Short2, decimal Per)> Pairs) Straddles(
        IReadOnlyList<TsetmcMarginLeg> legs, Dictionary<int, decimal> nakedUnits,
        IReadOnlyDictionary<string, TsetmcShortMargin> naked, decimal unit)
    {
        var priced = new List<(int A, int B, decimal Per)>();
        if (nakedUnits.Count < 2)
        {
            return (0, priced);
        }

        var candidates = new List<(int A, int B, decimal Saving)>();
        foreach (var a in nakedUnits.Keys.Where(i => legs[i].IsCall))
        foreach (var b in nakedUnits.Keys.Where(i =>
            !legs[i].IsCall && legs[i].Expiry == legs[a].Expiry && legs[a].Strike >= legs[i].Strike))
        {
            var valueA = naked[legs[a].Key];
            var valueB = naked[legs[b].Key];
            // The saving per unit is the Base of the leg with the lower margin, with the same tie
            // rule as the charge above.
            candidates.Add((a, b, (valueA.PerContract >= valueB.PerContract ? valueB.Base : valueA.Base) * unit));
        }

        var saved = 0m;
        var left = new Dictionary<int, decimal>(nakedUnits);
        // Greedy by largest saving; a leg's units, once used in one pair, are gone for the rest.
        foreach (var candidate in candidates.OrderByDescending(c => c.Saving))
        {
            var tenancy = Math.Min(left[candidate.A], left[candidate.B]);
            // Zero or negative savings are skipped, so a pair never raises the total.
            if (tenancy < 1 || candidate.Saving <= 0)
            {
                continue;
            }
            left[candidate.A] -= tenancy;
            left[candidate.B] -= tenancy;
            saved += candidate.Saving * tenancy;
            priced.Add((candidate.A, candidate.B, tenancy));
        }

        return (saved, priced);
    }

    /// <summary>
    ///  The fallback when the pairing above could not be decided: written
    ///  calls are covered by the long stock first, those with the higher
    ///  margin first, and the remainder of every written leg is charged its
    ///  naked margin.
    /// </summary>
    private static void CoverThenNaked(
        IReadOnlyList<TsetmcMarginLeg> legs, decimal[] left, List<int> shortIdx,
        decimal stockContracts,
        IReadOnlyDictionary<string, TsetmcShortMargin> naked, List<TsetmcMarginPart> parts)
    {
        var stock = stockContracts;
        // Calls come before puts (true sorts first when descending), and among calls the higher
        // naked margin is covered first.
        foreach (var s in shortIdx.OrderByDescending(i => legs[i].IsCall)
                                  .ThenByDescending(i => naked[legs[i].Key].PerContract))
        {
            var rest = left[s];
            if (legs[s].IsCall && stock > 0)
            {
                var covered = Math.Min(stock, rest);
                stock -= covered;
                rest -= covered;
                if (covered > 0)
                {
                    parts.Add(new TsetmcMarginPart(TsetmcMarginRule.CoveredCall, legs[s].Key, null, covered, 0));
                }
            }

            if (rest > 0)
            {
                parts.Add(new TsetmcMarginPart(
                    TsetmcMarginRule.Naked, legs[s].Key, null, rest, naked[legs[s].Key].PerContract * rest));
            }
        }
    }

    private static long Multisets(int choices, int units)
    {
        // C(units + choices - 1, choices - 1), computed multiplicatively.
        long result = 1;
        for (var i = 1; i <= units; i++)
        {
            result = checked(result * (choices - 1 + i)) / i;
            if (result > MaxSearchLeaves)
            {
                // Returns as soon as the partial count passes MaxSearchLeaves, so the value is
                // only a lower bound; the caller needs no more than that to refuse the search, and
                // stopping early keeps the checked product from overflowing.
                return result;
            }
        }

        return result;
    }

    private enum Choice
    {
        Naked,
        Cover,
        Pair,
    }

    private readonly record struct Option(Choice Choice, int Long, decimal CostPerUnit, TsetmcMarginRule Rule);
}
