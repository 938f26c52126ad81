/*
 * Turns a sell leg's best-bid IV into its mark IV and Black-Scholes greeks, using the underlying
 * price, strike and years to expiry, and returns an altered copy of the leg made with `with`.
 */
using System;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace App.OptionPayoff;

/// <summary>به‌روزرسانی IV و یونانی‌های پای فروش از IV بهترین قیمت خرید.</summary>
internal static class LegGreeksUpdater
{
    public static OptionWorkspaceLeg UpdateLegGreeks(OptionWorkspaceLeg leg, OptionTickerDto ticker, decimal underlyingPrice, double rate, DateTime now)
    {
        // Buy legs are returned as given.
        if (leg.Side == OrderSide.Buy) return leg;

        // A non-positive bid IV, underlying price or strike clears IV and all four greeks to zero.
        if (ticker.Bid1Iv <= 0m || underlyingPrice <= 0m || leg.Strike <= 0m)
            return leg with { MarkIv = 0m, Delta = 0m, Gamma = 0m, Vega = 0m, Theta = 0m };

        double years = IranOptionBlackScholes.YearsFromCalendarDays((TehranMarketClock.ExpiryUtc(leg.Expiry) - now).TotalDays);
        IranOptionGreeks? greeks = years > 0d
            ? IranOptionBlackScholes.Greeks((double)underlyingPrice, (double)leg.Strike, years, (double)ticker.Bid1Iv, leg.Type == OptionType.Call, rate, 0d)
            : null;

        if (greeks is not null)
            return leg with
            {
                MarkIv = ticker.Bid1Iv,
                Delta = ToDecimal(greeks.Delta),
                Gamma = ToDecimal(greeks.Gamma),
                Vega = ToDecimal(greeks.Vega),
                Theta = ToDecimal(greeks.Theta)
            };
        // At or past expiry only MarkIv is refreshed, and the greeks keep their earlier values.
        return leg with { MarkIv = ticker.Bid1Iv };
    }

    private static decimal ToDecimal(double value)
    {
        // NaN, infinities and magnitudes of 7.9e27 or more become 0, so the decimal cast stays in
        // range.
        if (!double.IsFinite(value) || !(Math.Abs(value) < 7.9e27)) return 0m;
        return (decimal)value;
    }
}
