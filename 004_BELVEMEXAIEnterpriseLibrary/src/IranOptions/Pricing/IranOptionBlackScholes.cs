namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

/// <summary>
/// The four analytic Black–Scholes Greeks for a European option on a
/// continuously dividend-paying underlying.
/// </summary>
/// <param name="Delta">Call in [0,1], put in [-1,0].</param>
/// <param name="Gamma">Per one underlying point, identical for call and put.</param>
/// <param name="Vega">Per one volatility point (one hundredth of a full unit).</param>
/// <param name="Theta">Per calendar day; negative values are the usual long-option decay.</param>
public sealed record IranOptionGreeks(
    double Delta,
    double Gamma,
    double Vega,
    double Theta);

/// <summary>
/// Pure Black–Scholes pricing, Greeks, and implied volatility. No I/O, no
/// clock, no allocation beyond value tuples. Thread-safe and deterministic.
///
/// <para>Scope decisions (Tehran Stock Exchange, EOD only):</para>
/// <list type="bullet">
///   <item>Pricing model: Black–Scholes, plus a dividend yield <c>q</c>.
///         TSE stock options are European and the underlying payout is cash.</item>
///   <item>Volatility is the free knob: <c>sigma</c> is the implied volatility
///         derived from the observed quote, never an assumed input.</item>
///   <item>Time unit: calendar days. No trading-calendar dependency.</item>
///   <item>Zero-time options price at intrinsic value; there is no IV to solve
///         at that point and one must not be fabricated.</item>
/// </list>
///
/// <para>Implied-volatility solver: bracket 0.01%..500%, 100 bisection
/// iterations, reject when the price lies outside the bracket's model values
/// or when no time to expiry remains.</para>
/// </summary>
public static class IranOptionBlackScholes
{
    /// <summary>Calendar days used to annualise. A year actually elapses in
    /// 365.25 days; the round 365 is used so the resulting implied
    /// volatilities stay comparable with common quote tools.</summary>
    public const double DaysPerYear = 365.0;

    /// <summary>Solver bracket.</summary>
    public const double MinVol = 0.0001;
    public const double MaxVol = 5.0;

    private const int Iterations = 100;

    /// <summary>Years from a calendar-day count.</summary>
    public static double YearsFromCalendarDays(double calendarDays) =>
        calendarDays / DaysPerYear;

    /// <summary>Standard normal probability density.</summary>
    public static double NormalPdf(double x) =>
        Math.Exp(-0.5 * x * x) / Math.Sqrt(2.0 * Math.PI);

    /// <summary>
    /// Standard normal cumulative distribution: a rational approximation near
    /// the centre and a continued fraction in the tails.
    /// </summary>
    public static double NormalCdf(double x)
    {
        var z = Math.Abs(x);
        double upperTail;
        // Beyond |x| = 37 the tail is below the smallest double, so it is set to zero outright
        // instead of being computed.
        if (z > 37.0)
        {
            upperTail = 0.0;
        }
        else
        {
            var expTerm = Math.Exp(-z * z / 2.0);
            // This threshold is 10 / sqrt(2); below it the rational approximation is used, and
            // above it the continued fraction takes over.
            if (z < 7.071_067_811_865_47)
            {
                var numerator =
                    ((((((0.035_262_496_599_891_1 * z + 0.700_383_064_443_688) * z + 6.373_962_203_531_65) * z
                        + 33.912_866_078_383) * z + 112.079_291_497_871) * z + 221.213_596_169_931) * z
                        + 220.206_867_912_376);
                var denominator =
                    (((((((0.088_388_347_648_318_4 * z + 1.755_667_163_182_64) * z + 16.064_177_579_207) * z
                        + 86.780_732_202_946_1) * z + 296.564_248_779_674) * z + 637.333_633_378_831) * z
                        + 793.826_512_519_948) * z + 440.413_735_824_752);
                upperTail = expTerm * numerator / denominator;
            }
            else
            {
                var cf =
                    z + (1.0 / (z + (2.0 / (z + (3.0 / (z + (4.0 / (z + 0.65))))))));
                // This constant is sqrt(2 * pi), which normalises the density term in the tail
                // formula.
                upperTail = expTerm / cf / 2.506_628_274_631;
            }
        }

        // The upper tail of |x| is computed once, and symmetry gives the CDF for either sign of x.
        return x > 0.0 ? 1.0 - upperTail : upperTail;
    }

    /// <summary>
    /// Black–Scholes price with continuous dividend yield.
    ///
    /// <para>Zero or negative <paramref name="years"/> returns intrinsic value.
    /// Zero volatility returns the discounted intrinsic value, which is the
    /// correct limiting price rather than an error.</para>
    /// </summary>
    public static double Price(
        double spot,
        double strike,
        double years,
        double vol,
        bool isCall,
        double rate,
        double dividendYield)
    {
        // A non-positive spot or strike prices at zero; without this check the logarithm in D
        // would fail.
        if (spot <= 0.0 || strike <= 0.0)
        {
            return 0.0;
        }

        var discountedSpot = spot * Math.Exp(-dividendYield * years);
        var discountedStrike = strike * Math.Exp(-rate * years);

        // At or past expiry the value is plain undiscounted intrinsic value, checked before vol so
        // that D never divides by zero time.
        if (years <= 0.0)
        {
            return Math.Max(0.0, isCall ? spot - strike : strike - spot);
        }

        if (vol <= 0.0)
        {
            // At zero volatility the option is worth its discounted intrinsic value, taken on the
            // dividend-adjusted forward.
            return Math.Max(0.0, isCall ? discountedSpot - discountedStrike : discountedStrike - discountedSpot);
        }

        var (d1, d2) = D(spot, strike, years, vol, rate, dividendYield);
        return isCall
            ? discountedSpot * NormalCdf(d1) - discountedStrike * NormalCdf(d2)
            : discountedStrike * NormalCdf(-d2) - discountedSpot * NormalCdf(-d1);
    }

    /// <summary>
    /// No-arbitrage bounds on the option value: the lower bound is discounted
    /// intrinsic value, the upper bound is the discounted forward (for a call)
    /// or the discounted strike (for a put). A quote outside these bounds
    /// cannot correspond to any volatility, which is how bad EOD rows surface.
    /// </summary>
    public static (double Lower, double Upper) NoArbitrageBounds(
        double spot,
        double strike,
        double years,
        bool isCall,
        double rate,
        double dividendYield)
    {
        var discountedSpot = spot * Math.Exp(-dividendYield * years);
        var discountedStrike = strike * Math.Exp(-rate * years);
        // Both bounds use the same discounting as Price, so any price strictly between them lies
        // within the model's range.
        return isCall
            ? (Math.Max(0.0, discountedSpot - discountedStrike), discountedSpot)
            : (Math.Max(0.0, discountedStrike - discountedSpot), discountedStrike);
    }

    /// <summary>
    /// Closed-form Delta, Gamma, Vega, and Theta. Returns <c>null</c> for the
    /// singular corners (non-positive time or volatility) and for non-finite
    /// inputs — there is no meaningful Greek there.
    /// </summary>
    public static IranOptionGreeks? Greeks(
        double spot,
        double strike,
        double years,
        double vol,
        bool isCall,
        double rate,
        double dividendYield)
    {
        if (!AllFinite(spot, strike, years, vol, rate, dividendYield))
        {
            return null;
        }

        // Time and volatility must both be positive because D divides by vol * sqrt(years).
        if (spot <= 0.0 || strike <= 0.0 || years <= 0.0 || vol <= 0.0)
        {
            return null;
        }

        var (d1, d2) = D(spot, strike, years, vol, rate, dividendYield);
        var sqrtT = Math.Sqrt(years);
        var discDiv = Math.Exp(-dividendYield * years);
        var discRate = Math.Exp(-rate * years);
        var nPrimeD1 = NormalPdf(d1);

        // Put delta is the call delta minus e^(-qT), computed here through N(-d1).
        var delta = isCall ? discDiv * NormalCdf(d1) : -discDiv * NormalCdf(-d1);

        // Gamma and Vega are identical for call and put under continuous yield.
        var gamma = discDiv * nPrimeD1 / (spot * vol * sqrtT);
        var vegaPerUnit = spot * discDiv * nPrimeD1 * sqrtT;

        var commonTheta = (-spot * discDiv * nPrimeD1 * vol) / (2.0 * sqrtT);
        var thetaPerYear = isCall
            ? commonTheta
                - rate * strike * discRate * NormalCdf(d2)
                + dividendYield * spot * discDiv * NormalCdf(d1)
            : commonTheta
                + rate * strike * discRate * NormalCdf(-d2)
                - dividendYield * spot * discDiv * NormalCdf(-d1);

        return new IranOptionGreeks(
            Delta: delta,
            Gamma: gamma,
            Vega: vegaPerUnit / 100.0,
            Theta: thetaPerYear / DaysPerYear);
    }

    /// <summary>
    /// Implied volatility by bisection on <c>[MinVol, MaxVol]</c>, 100
    /// iterations. Returns the midpoint after the last iteration, so the
    /// resolution is <c>(MaxVol - MinVol) / 2^100</c> and there is no early
    /// exit — identical results on every platform.
    ///
    /// <para>Exclusions, in the order they are checked:</para>
    /// <list type="bullet">
    ///   <item>non-positive spot, strike, time, or price, and any non-finite input;</item>
    ///   <item>a price outside the no-arbitrage bounds;</item>
    ///   <item>a model price at either bracket end that fails to bracket the
    ///         observed price, which rejects crossed books and bad EOD rows
    ///         without hiding them;</item>
    ///   <item>a solution pinned against either end of the bracket.</item>
    /// </list>
    /// </summary>
    public static (double? ImpliedVol, IranOptionIvExclusion Reason) SolveImpliedVol(
        double price,
        double spot,
        double strike,
        double years,
        bool isCall,
        double rate,
        double dividendYield)
    {
        // The checks run in the order of the exclusion list, so the first condition that fails
        // decides the reported reason.
        if (!AllFinite(price, spot, strike, years, rate, dividendYield))
        {
            return (null, IranOptionIvExclusion.NonFiniteInput);
        }

        if (spot <= 0.0)
        {
            return (null, IranOptionIvExclusion.NonPositiveSpot);
        }

        if (strike <= 0.0)
        {
            return (null, IranOptionIvExclusion.NonPositiveStrike);
        }

        if (years <= 0.0)
        {
            return (null, IranOptionIvExclusion.NonPositiveTimeToExpiry);
        }

        if (price <= 0.0)
        {
            return (null, IranOptionIvExclusion.NonPositivePrice);
        }

        var (lower, upper) = NoArbitrageBounds(spot, strike, years, isCall, rate, dividendYield);

        // The observed price must sit strictly inside the model's domain.
        // Everything that fails here is a deliberate exclusion, not an error.
        var epsilon = 1e-12 * Math.Max(1.0, price);
        if (price <= lower + epsilon)
        {
            return (null, IranOptionIvExclusion.BelowNoArbitrageBound);
        }

        if (price >= upper - epsilon)
        {
            return (null, IranOptionIvExclusion.AboveNoArbitrageBound);
        }

        var modelAtMaxVol = Price(spot, strike, years, MaxVol, isCall, rate, dividendYield);
        // Price rises with volatility, so if the price at 500% is still below the quote, no
        // volatility inside the bracket can reach it.
        if (modelAtMaxVol < price)
        {
            return (null, IranOptionIvExclusion.VolatilityOutOfRange);
        }

        var modelAtMinVol = Price(spot, strike, years, MinVol, isCall, rate, dividendYield);
        if (modelAtMinVol > price)
        {
            return (null, IranOptionIvExclusion.VolatilityOutOfRange);
        }

        var low = MinVol;
        var high = MaxVol;
        // There is no early exit, so every call runs exactly 100 pricings; the invariant is
        // Price(low) < price <= Price(high).
        for (var i = 0; i < Iterations; i++)
        {
            var mid = 0.5 * (low + high);
            if (Price(spot, strike, years, mid, isCall, rate, dividendYield) < price)
            {
                low = mid;
            }
            else
            {
                high = mid;
            }
        }

        var implied = 0.5 * (low + high);
        // Solutions within roughly 0.000001 of MinVol, or at or above 4.95, count as pinned to the
        // bracket and are rejected.
        return implied > 0.000101 && implied < 0.99 * MaxVol
            ? (implied, IranOptionIvExclusion.None)
            : (null, IranOptionIvExclusion.VolatilityOutOfRange);
    }

    private static (double D1, double D2) D(
        double spot,
        double strike,
        double years,
        double vol,
        double rate,
        double dividendYield)
    {
        var volSqrtT = vol * Math.Sqrt(years);
        // d2 = d1 - vol * sqrt(T); returning volSqrtT lets d2 be formed without recomputing the
        // square root.
        var d1 = (Math.Log(spot / strike) + (rate - dividendYield + 0.5 * vol * vol) * years) / volSqrtT;
        return (d1, d1 - volSqrtT);
    }

    private static bool AllFinite(params double[] values)
    {
        foreach (var value in values)
        {
            if (!double.IsFinite(value))
            {
                return false;
            }
        }

        return true;
    }
}
