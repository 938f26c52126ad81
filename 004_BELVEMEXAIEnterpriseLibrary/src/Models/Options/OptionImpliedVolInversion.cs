/*
 * Prices European Black-Scholes options with no rate or dividend, and inverts such a price into an
 * implied volatility by bisection between MinVol and MaxVol. Solve first rejects inputs that have
 * no positive solution and checks the target against the MaxVol price. It then halves the bracket
 * a fixed number of times, relying on the option price rising with volatility. The decimal
 * overload only converts its inputs and delegates. NormalCdf is built on the private Erf
 * approximation and is also used by other option code.
 */
using System;
namespace BELVEMEX.AI.Enterprise.Library.Models.Options
{
    /// <summary>
    /// Bisection implied-volatility inversion for European Black-Scholes options
    /// without dividends.
    /// </summary>
    public static class OptionImpliedVolInversion
    {
        public const double MinVol = 0.0001;
        public const double MaxVol = 5.0;
        private const int Iterations = 100;

        private static readonly double SqrtTwo = Math.Sqrt(2.0);

        public static double NormalCdf(double x) =>
            0.5 * (1.0 + Erf(x / SqrtTwo));

        public static double Price(double spot, double strike, double years, double vol, bool isCall)
        {
            // A non-positive spot or strike gives 0 rather than throwing, because Math.Log(spot /
            // strike) would be undefined.
            if (spot <= 0 || strike <= 0)
                return 0;
            // At expiry or at zero vol the option is worth its undiscounted intrinsic value; for
            // example, a call with spot 110 and strike 100 gives 10.
            if (years <= 0 || vol <= 0)
                return Math.Max(0, isCall ? spot - strike : strike - spot);

            double sqrtYears = Math.Sqrt(years);
            double d1 = (Math.Log(spot / strike) + 0.5 * vol * vol * years) / (vol * sqrtYears);
            double d2 = d1 - vol * sqrtYears;

            return isCall
                ? spot * NormalCdf(d1) - strike * NormalCdf(d2)
                : strike * NormalCdf(-d2) - spot * NormalCdf(-d1);
        }

        public static double? Solve(double price, double spot, double strike, double years, bool isCall)
        {
            if (price <= 0 || spot <= 0 || strike <= 0 || years <= 0)
                return null;

            double intrinsic = Math.Max(0.0, isCall ? spot - strike : strike - spot);
            // A price at or below intrinsic value (plus a 1e-9 tolerance) has no time value, so no
            // positive vol reproduces it.
            if (price <= intrinsic + 1e-9)
                return null;

            // If even MaxVol prices below the target, the root lies outside the bracket.
            if (Price(spot, strike, years, MaxVol, isCall) < price)
                return null;

            double loVol = MinVol;
            double hiVol = MaxVol;

            // After 100 halvings the bracket width is about 5 / 2^100, far below double
            // resolution, so the loop always ends converged.
            for (int i = 0; i < Iterations; i++)
            {
                double mid = 0.5 * (loVol + hiVol);
                if (Price(spot, strike, years, mid, isCall) < price)
                    loVol = mid;
                else
                    hiVol = mid;
            }

            double vol = 0.5 * (loVol + hiVol);
            // A result hugging either bound means the root was pinned to the bracket edge, so it
            // is reported as no solution.
            if (vol <= 0.000101 || vol >= 4.95)
                return null;

            return vol;
        }

        public static decimal? Solve(
            decimal price,
            decimal spot,
            decimal strike,
            double years,
            bool isCall)
        {
            var iv = Solve(
                (double)price,
                (double)spot,
                (double)strike,
                years,
                isCall);

            if (iv is null)
                return null;

            return (decimal)iv.Value;
        }

        /// <summary>Abramowitz–Stegun 7.1.26, absolute error about 1.5e-7.</summary>
        private static double Erf(double x)
        {
            double sign = x < 0 ? -1.0 : 1.0;
            x = Math.Abs(x);
            double t = 1.0 / (1.0 + 0.3275911 * x);
            double y = 1.0 -
                       (((((1.061405429 * t - 1.453152027) * t) + 1.421413741) * t - 0.284496736) * t + 0.254829592) *
                       t * Math.Exp(-x * x);
            return sign * y;
        }
    }
}
