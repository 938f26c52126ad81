/*
 * Checks the pricing math: Black-Scholes prices and greeks, the implied-volatility solvers, and
 * the exchange's margin rules for naked shorts and multi-leg structures. Each result is either
 * tied to a closed-form identity or worked out by hand. The error-path test checks that
 * out-of-range inputs return an exclusion reason or null, or throw.
 */
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Xunit;

namespace Library.Options.Tests;

public sealed class PricingTests
{
    [Fact]
    public void BlackScholes_PriceGreeksAndImpliedVolSolve()
    {
        const double s = 3000, k = 3000, t = 0.25, vol = 0.4, r = 0.2;
        var call = IranOptionBlackScholes.Price(s, k, t, vol, true, r, 0);
        var put = IranOptionBlackScholes.Price(s, k, t, vol, false, r, 0);
        // With zero dividend yield, parity requires C − P = S − K·e^(−rT), which holds to 6
        // decimals.
        Assert.Equal(s - k * Math.Exp(-r * t), call - put, 6); // put-call parity

        var g = IranOptionBlackScholes.Greeks(s, k, t, vol, true, r, 0)!;
        Assert.InRange(g.Delta, 0.5, 1);
        Assert.True(g.Gamma > 0 && g.Vega > 0 && g.Theta < 0);

        // Solving from the model's own price must return the 0.4 input, rounded to 6 places.
        var (iv, reason) = IranOptionBlackScholes.SolveImpliedVol(call, s, k, t, true, r, 0);
        Assert.Equal((vol, IranOptionIvExclusion.None), (Math.Round(iv!.Value, 6), reason));

        // The book is call ± 5, so the mid is exactly the model price and the solved IV again
        // matches 0.4.
        var fromBook = IranOptionIvCalculator.Compute(s, k, t, call - 5, call + 5, true, new IranOptionPricingSettings(r, 0, new DateOnly(2026, 1, 1)));
        Assert.True(fromBook.HasIv);
        Assert.Equal(call, fromBook.Mid!.Value, 6);
        Assert.Equal(vol, fromBook.ImpliedVol!.Value, 6);

        // The zero-rate inverter must recover its own 0.3 input in the same way.
        var zeroRate = OptionImpliedVolInversion.Price(100, 100, 0.5, 0.3, false);
        Assert.Equal(0.3, OptionImpliedVolInversion.Solve(zeroRate, 100, 100, 0.5, false)!.Value, 6);
    }

    [Fact]
    public void Margins_ShortAndStructureUnderTheExchangeRules()
    {
        var rules = TsetmcMarginRules.Exchange;
        var naked = TsetmcMargin.Short(true, 10_000, 11_000, 500, 1000, rules);
        // ContractValue is 500 × 1000 = 500,000.
        Assert.Equal((1_000_000m, 1_000_000m, 1_010_000m, 500_000m), (naked.I1, naked.I2, naked.Base, naked.ContractValue));
        // The per-contract margin is Base plus ContractValue: 1,010,000 + 500,000.
        Assert.Equal(1_510_000m, naked.PerContract);

        var e = new DateOnly(2026, 2, 18);
        var spread = TsetmcMargin.Structure(
            [new("S", true, true, 3000, e, 150, 2), new("L", true, false, 3200, e, 80, 2)], 3000, 1000, 0, rules);
        var part = Assert.Single(spread.Parts);
        Assert.Equal((TsetmcMarginRule.CreditSpread, "S", "L"), (part.Rule, part.ShortKey, part.WithKey));
        Assert.True(spread.Total < spread.IfEveryShortNaked);
        Assert.Equal(300_000m, spread.PremiumReceived);

        // With the numeric argument after contract size set to 1 instead of 0, the lone short call
        // is matched as a covered call.
        var covered = TsetmcMargin.Structure([new("S", true, true, 3000, e, 150, 1)], 3000, 1000, 1, rules);
        Assert.Equal(TsetmcMarginRule.CoveredCall, Assert.Single(covered.Parts).Rule);
    }

    // ---- error paths ----

    [Fact]
    public void PricingRefusesOutOfRangeInputs()
    {
        // The no-arbitrage floor for the 2000 call is about 3000 − 2000·e^(−0.05) ≈ 1097, so a
        // price of 1 cannot be solved.
        Assert.Equal(IranOptionIvExclusion.BelowNoArbitrageBound, IranOptionBlackScholes.SolveImpliedVol(1, 3000, 2000, 0.25, true, 0.2, 0).Reason);
        Assert.Equal(IranOptionIvExclusion.NonPositiveStrike, IranOptionBlackScholes.SolveImpliedVol(100, 3000, 0, 0.25, true, 0.2, 0).Reason);
        // Bid 200 above ask 150 is a crossed book.
        Assert.Equal(IranOptionIvExclusion.CrossedBook, IranOptionIvCalculator.Compute(3000, 3000, 0.25, 200, 150, true).Reason);
        Assert.Equal(IranOptionIvExclusion.InvalidSettings, IranOptionIvCalculator.Compute(3000, 3000, 0.25, 150, 200, true, new(7, 0, default)).Reason);
        // The 90 call's intrinsic value is 10, far above the 0.5 price, so no volatility exists.
        Assert.Null(OptionImpliedVolInversion.Solve(0.5, 100, 90, 0.5, true)); // below intrinsic
        Assert.Throws<ArgumentOutOfRangeException>(() => TsetmcMargin.Short(true, 3000, 0, 100, 1000, TsetmcMarginRules.Exchange));
        Assert.Throws<ArgumentException>(() => TsetmcMargin.Short(true, 3000, 3000, 100, 1000, TsetmcMarginRules.Exchange with { A = 2 }));

        var start = new DateOnly(2025, 1, 1);
        var twenty = Enumerable.Range(0, 20).Select(i => (start.AddDays(i), i % 2 == 0 ? 100m : 102m)).ToList();
        // Twenty closes give only 19 returns, one short for the three-month window.
        Assert.Null(IranHistoricalVolatility.Compute(twenty, IranHvWindow.ThreeMonths)); // 19 returns
        // Twenty-one equal closes give zero variance, and the result is null rather than a
        // volatility of 0.
        Assert.Null(IranHistoricalVolatility.Compute(twenty.Select(c => (c.Item1, 100m)).Append((start.AddDays(20), 100m)), IranHvWindow.ThreeMonths)); // flat
    }
}
