using System;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

public static class IranOptionLabFigures
{
    /// <summary>Default rate the option lab prices against.</summary>
    public const double DefaultRiskFreeRate = 0.40;

    /// <summary>Lower bound accepted for the rate field — below this the model is reporting
    /// nonsense, not a price under a plausible rate.</summary>
    public const double MinRate = 0.0;

    /// <summary>Upper bound accepted for the rate field. The formula itself accepts any value
    /// <see cref="System.Math.Exp"/> can represent; 300% is well past anything this lab is ever
    /// compared against and stays clear of overflow.</summary>
    public const double MaxRate = 3.0;

    /// <summary>
    /// Calendar days over 365, floored at zero, so a past expiry yields 0 years and Theoretical
    /// then returns null. Example: 73 days to expiry gives 0.2 years.
    /// </summary>
    public static double YearsToExpiry(DateTime expiryUtc, DateTime nowUtc) =>
        Math.Max(0, (expiryUtc - nowUtc).TotalDays / IranOptionBlackScholes.DaysPerYear);

    /// <summary>
    /// Black–Scholes theoretical premium and Greeks for the contract's own right. Returns null when
    /// there is no contract to price against, when <paramref name="years"/> is zero or negative
    /// (at/after expiry), when <paramref name="volatility"/> is not a usable number, or when
    /// <paramref name="rate"/> is outside <c>[0, 3]</c> — so the caller decides how to render a
    /// missing model value without ever showing a negative, complex, or overflowed figure.
    /// </summary>
    /// <remarks>
    /// Accepts only strictly positive <paramref name="years"/>, rejecting the moment of expiry
    /// outright rather than special-casing it to <c>sigma·√years = 0</c>.
    /// </remarks>
    public static IranOptionTheoretical? Theoretical(
        decimal spot, decimal strike, double years, double rate, double volatility, bool isCall)
    {
        // Decimal inputs are checked before the casts to double below, so a non-positive spot or
        // strike never reaches the logarithm in the model.
        if (spot <= 0m || strike <= 0m || years <= 0.0 || !double.IsFinite(years)) return null;
        if (!double.IsFinite(volatility) || volatility <= 0.0) return null;
        // The range pattern rejects values outside MinRate..MaxRate inclusive; NaN is caught first
        // because it would fail both comparisons silently.
        if (!double.IsFinite(rate) || rate is < MinRate or > MaxRate) return null;

        // Dividend yield is passed as zero here, unlike the settings record, which carries its own
        // yield.
        var price = IranOptionBlackScholes.Price((double)spot, (double)strike, years, volatility, isCall, rate, 0.0);
        // a non-finite or negative model price is never surfaced as a figure
        if (!double.IsFinite(price) || price < 0.0) return null;

        // Greeks are computed only once the price is finite and non-negative, so a rejected price
        // never comes with Greeks.
        var greeks = IranOptionBlackScholes.Greeks((double)spot, (double)strike, years, volatility, isCall, rate, 0.0);
        return new IranOptionTheoretical((decimal)price, greeks);
    }

    /// <summary>
    /// Call breakeven sits above strike, put breakeven below. Example: strike 10,000 and premium
    /// 500 give 10,500 for a call and 9,500 for a put.
    /// </summary>
    public static decimal Breakeven(decimal strike, decimal premium, bool isCall) =>
        isCall ? strike + premium : strike - premium;

    /// <summary>
    /// Fraction of spot the underlying must move to reach breakeven; null for a non-positive spot
    /// avoids division by zero.
    /// </summary>
    public static decimal? BreakevenDistance(decimal breakeven, decimal spot)
    {
        if (spot <= 0m) return null;
        // Negative when breakeven is below spot. Example: breakeven 10,500 with spot 10,000 gives
        // 0.05.
        return (breakeven - spot) / spot;
    }

    /// <summary>
    /// Clamped at zero, so an out-of-the-money contract has no intrinsic value rather than a
    /// negative one.
    /// </summary>
    public static decimal Intrinsic(decimal spot, decimal strike, bool isCall) =>
        Math.Max(0m, isCall ? spot - strike : strike - spot);

    /// <summary>
    /// Not clamped: a premium below intrinsic yields a negative time value.
    /// </summary>
    public static decimal TimeValue(decimal premium, decimal intrinsic) => premium - intrinsic;
}
