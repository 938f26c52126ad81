/*
 * Finds the strike where open interest pays out least: each distinct positive strike is tried as
 * the settlement, TotalPain sums the holders' intrinsic value there, and the lowest total wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.OptionPayoff;

/// <summary>قیمت اعمالی که در آن مجموع ارزش ذاتی موقعیت‌های باز کمینه است (Max Pain).</summary>
internal static class MaxPainCalculator
{
    public static decimal? FindMaxPainStrike(IReadOnlyList<StrikeOpenInterest> strikes)
    {
        // Empty input, or input with no positive call or put OI, gives null.
        if (strikes.Count == 0 || !strikes.Any(static s => s.CallOpenInterest is > 0m || s.PutOpenInterest is > 0m))
            return null;

        decimal? bestStrike = null;
        decimal bestPain = decimal.MaxValue;
        // Ascending order with a strict < keeps the lowest strike on ties. Example: call OI 10 at
        // 100 and put OI 5 at 110 give pain 50 at 100 and 100 at 110, so 100 wins.
        foreach (decimal candidate in strikes.Select(static s => s.Strike).Where(static k => k > 0m).Distinct().OrderBy(static k => k))
        {
            decimal pain = TotalPain(strikes, candidate);
            if (pain < bestPain)
            {
                bestPain = pain;
                bestStrike = candidate;
            }
        }
        return bestStrike;
    }

    public static decimal TotalPain(IReadOnlyList<StrikeOpenInterest> strikes, decimal settlement)
    {
        decimal total = 0m;
        foreach (StrikeOpenInterest s in strikes)
        {
            if (s.CallOpenInterest is decimal callOi && callOi > 0m)
                total += callOi * Math.Max(0m, settlement - s.Strike);
            if (s.PutOpenInterest is decimal putOi && putOi > 0m)
                total += putOi * Math.Max(0m, s.Strike - settlement);
        }
        return total;
    }
}
