using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Xunit;
using static Library.Options.Tests.StandInFixture;

namespace Library.Options.Tests;

[Collection("stand-in")]
public sealed class StrategyTests(StandInFixture f)
{
    static readonly DateOnly Today = StandInFixture.Served(2026, 1, 11), Expiry = StandInFixture.Served(2026, 2, 18);
    /// <summary>
    /// Taker rate, maker rate and a third rate; later tests set the second and third to null to
    /// show what each one enables.
    /// </summary>
    static readonly OptionFeePolicy Fees = OptionFeePolicy.FromRates(0.00103m, 0.00103m, 0.0005m);

    /// <summary>Bull call spread 2800/3000 on خودرو, one contract (1000 shares), crossable prices: buy at 336, sell at 188.</summary>
    OptionStrategyPlan BullCallSpread() => OptionStrategyPlanBuilder.Build(
        OptionStrategyCatalog.Get(OptionStrategyKind.BullCallSpread), "خودرو", [Expiry], [2800m, 3000m], 1000m, f.Chain, f.Tickers, 3000m);

    /// <summary>
    /// Folds the plan's legs into an empty workspace one at a time; each AddLeg returns a new
    /// workspace.
    /// </summary>
    OptionStrategyWorkspace Workspace() => BullCallSpread().Legs.Aggregate(
        OptionStrategyWorkspace.Empty("خودرو", 3000m), (w, l) => w.AddLeg(OptionWorkspaceLeg.FromPlanLeg(l)));

    /// <summary>
    /// Symbols that fail to parse are grouped under default(DateOnly) instead of being dropped.
    /// </summary>
    IReadOnlyDictionary<DateOnly, IReadOnlyList<OptionTickerDto>> TickersByExpiry() => f.Tickers
        .GroupBy(t => TsetmcOptionSymbol.TryParse(t.Symbol, out var s) ? s!.Expiry : default)
        .ToDictionary(g => g.Key, g => (IReadOnlyList<OptionTickerDto>)g.ToList());

    [Fact]
    public void Catalogue_LookupsAndRecognizer()
    {
        Assert.Contains(OptionStrategyCatalog.ByOutlook(OptionStrategyOutlook.Bullish), d => d.Kind == OptionStrategyKind.BullCallSpread);
        Assert.NotNull(OptionStrategyCatalog.Find(OptionStrategyKind.CoveredCall)!.Stock);

        OptionLegShape[] legs = [new(OrderSide.Sell, OptionType.Call, 3000, Expiry, 2000), new(OrderSide.Buy, OptionType.Call, 2800, Expiry, 2000)];
        // A 2800 call bought and a 3000 call sold in equal quantity are recognised as a bull call
        // spread, whatever order the legs come in.
        Assert.Equal(OptionStrategyKind.BullCallSpread, OptionStrategyRecognizer.Recognize(legs));
        Assert.Equal(OptionStrategyKind.CoveredCall, OptionStrategyRecognizer.RecognizeStockHedge(OrderSide.Buy, [legs[0]]).Kind);
        // Unequal quantities (2000 against 3000) match no strategy.
        Assert.Null(OptionStrategyRecognizer.Recognize([legs[0], legs[1] with { Quantity = 3000 }]));
    }

    [Fact]
    public void PlanBuilderAndMath_PayoffMaxProfitLossAndBreakeven()
    {
        var plan = BullCallSpread();
        Assert.True(plan.IsExecutable, string.Join(" ", plan.Problems));
        Assert.Equal([(OrderSide.Buy, 336m), (OrderSide.Sell, 188m)], plan.Legs.Select(l => (l.Side, l.Premium)));

        var m = OptionStrategyMath.Compute(plan);
        // Net debit (336 − 188) × 1000 = 148,000. Max profit is the 200 width less 148, times 1000
        // = 52,000. Max loss is the debit.
        Assert.Equal((148_000m, 52_000m, 148_000m), (m.NetDebit, m.MaxProfit!.Value, m.MaxLoss!.Value));
        // Breakeven is 2800 + 148 = 2948.
        Assert.Equal([2948m], m.BreakEvens);
        Assert.Equal(52_000m, OptionStrategyMath.PayoffAt(plan, 3500m));
        // At 2900 the long call is worth 100, so (100 − 148) × 1000 = −48,000.
        Assert.Equal(-48_000m, OptionStrategyMath.PayoffAt(plan, 2900m));

        // With a spacing of 1 around 2900, the suggestion is the neighbouring strikes 2800 and
        // 3000.
        Assert.Equal([2800m, 3000m], OptionStrategyPlanBuilder.SuggestStrikes(plan.Definition, [2800m, 3000m, 3200m], 2900m, 1));
    }

    [Fact]
    public void WorkspaceStats_WithFees()
    {
        var m = OptionWorkspaceStats.Compute(Workspace(), feePolicy: Fees);
        Assert.True(m.IsPayoffValid, m.Caveat);
        Assert.Equal((148_000m, 52_000m, 148_000m), (m.NetEntryCost, m.MaxProfit!.Value, m.MaxLoss!.Value));
        // The breakeven 2948 lies below the 3000 spot by (2948 − 3000) / 3000 = −1.73 %.
        Assert.Equal(new OptionWorkspaceBreakEven(2948m, OptionBreakevenSide.Below, -1.73m), Assert.Single(m.BreakEvens));
        Assert.True(m.Fee.IsComplete);
        // Per leg, 0.00103 × 3000 = 3.09 is below 0.07 × 336 = 23.52 and 0.07 × 188 = 13.16, so 2
        // × 3.09 × 1000 = 6180.
        Assert.Equal(6180m, m.Fee.EntryFees); // 2 legs × min(0.00103 × 3000, 0.07 × premium) × 1000
        Assert.True(m.NetOfFees.MaxLoss > m.MaxLoss && m.NetOfFees.MaxProfit < m.MaxProfit);
        Assert.True(m.NetOfFees.BreakEvens[0].Price > 2948m);

        var takerOnly = OptionFeePolicy.FromRates(0.00103m, null, null);
        var noSettle = OptionWorkspaceStats.Compute(Workspace(), feePolicy: takerOnly);
        // Without the third rate, fees are complete for taker entry, but no net-of-fees figures
        // are given.
        Assert.True(noSettle.Fee.IsComplete && noSettle.NetOfFees is null);
        // A null maker rate makes maker-style fees incomplete.
        Assert.False(OptionWorkspaceStats.Compute(Workspace(), feePolicy: takerOnly, feeStyle: OptionFeeStyle.Maker).Fee.IsComplete);
    }

    [Fact]
    public void Scanner_ScanAndExplainEmpty()
    {
        var criteria = TsetmcScanDefaults.Criteria(1000m) with { Families = [OptionStrategyKind.BullCallSpread, OptionStrategyKind.BearCallSpread] };
        var result = OptionStrategyScanner.Scan("خودرو", f.Chain, TickersByExpiry(), 3000m, criteria, Today);
        var best = Assert.Single(result.Candidates);
        // The one surviving candidate is the 3000/3200 bull call spread, not the 2800/3000 spread
        // built above.
        Assert.Equal([3000m, 3200m], best.Plan.Strikes);
        Assert.Equal(OptionStrategyKind.BullCallSpread, best.Plan.Definition.Kind);

        var strict = OptionStrategyScanner.Scan("خودرو", f.Chain, TickersByExpiry(), 3000m, criteria with { MinReturnOnRisk = 5m }, Today);
        Assert.Empty(strict.Candidates);
        // When the scan comes back empty, its explanation quotes the most common rejection reason.
        Assert.Contains(strict.TopRejectionReason!, OptionStrategyScanner.ExplainEmpty(strict));
    }

    [Fact]
    public void Radar_Advice()
    {
        // The scan of the advice runs in the desk's radar test.
        var advice = OptionRadarAdvisor.Advise(RadarGoal.CapitalGain, RadarOutlook.MildBullish, RadarRisk.Balanced);
        // Advice never picks a kind listed in Never.
        Assert.DoesNotContain(advice.Picks, p => OptionRadarAdvisor.Never.Contains(p.Kind));
        Assert.Equal(OptionRadarAdvisor.NoViewMessage, OptionRadarAdvisor.Advise(RadarGoal.Income, RadarOutlook.NoView, RadarRisk.Balanced).Message);
    }

    [Fact]
    public void ProjectionAndTimeMatrix()
    {
        var ws = Workspace();
        var atExpiry = OptionProjection.Project(ws, Expiry, 3100m);
        Assert.True(atExpiry.IsComplete, atExpiry.Caveat);
        // At expiry with 3100 above both strikes, the spread pays its full 52,000.
        Assert.Equal(52_000m, atExpiry.Pnl);
        var before = OptionProjection.Project(ws, Today, 3000m);
        Assert.True(before.IsComplete);
        Assert.InRange(before.Pnl!.Value, -30_000m, 10_000m);

        // Rungs beyond the ±10 % range are left out (the lab's matrix test prices the rungs).
        var matrix = OptionTimeMatrixBuilder.Build(ws, Today, [2800m, 3000m, 3200m, 4000m], 10m, maxDateColumns: 5);
        // The 10 % range around 3000 spans 2700 to 3300, so only 4000 is dropped.
        Assert.Equal([2800m, 3000m, 3200m], matrix.Strikes);
    }

    [Fact]
    public void CapitalReturnsAndFees()
    {
        var ws = Workspace();
        var capital = OptionCapitalReturns.Capital(ws, _ => 400_000m);
        Assert.Equal((400_000m, 336_000m, 188_000m), (capital.Margin, capital.PremiumPaid, capital.PremiumReceived));
        // Capital = margin + premium paid − premium received = 400,000 + 336,000 − 188,000.
        Assert.Equal(548_000m, capital.Capital);
        Assert.Equal(38, OptionCapitalReturns.DaysToNearestExpiry(ws, Today));

        var r = OptionCapitalReturns.Returns(52_000m, 148_000m, 38);
        // Simple annual return = 52,000 / 148,000 scaled by 365 / 38 days.
        Assert.Equal(52_000m / 148_000m * 365 / 38, r.AnnualSimple);
        // A zero capital base gives no return rather than a division by zero.
        Assert.Null(OptionCapitalReturns.Returns(1m, 0m, 38).ToExpiry);

        // Here the fee is 0.00103 × 3000 = 3.09 against a cap of 0.07 × 0.1 = 0.007, so the fee is
        // 0.007 × 1000 = 7.
        Assert.Equal(7m, OptionFeeCalculator.TradeFee(Fees, OptionFeeStyle.Taker, 3000m, 0.1m, 1000m)); // the cap binds: 0.07 × 0.1 × 1000
        Assert.Equal(0m, OptionFeeCalculator.DeliveryFee(Fees, false, 3000m, 0m, 1000m, null));
        // With no rates set, the fee is unknown (null), not zero.
        Assert.Null(OptionFeeCalculator.TradeFee(OptionFeePolicy.FromRates(null, null, null), OptionFeeStyle.Taker, 3000m, 100m, 1m));
    }

    [Fact]
    public void WorkspaceLink_RoundTripAndDamagedLink()
    {
        var ws = OptionStrategyWorkspace.Empty("btc", 61000m)
            .AddLeg(OptionWorkspaceLeg.Create("BTC-27MAR26-60000-C", OrderSide.Buy, 0.5m, 2500m, customEntryPrice: 2400m))
            .AddLeg(OptionWorkspaceLeg.Create("BTC-27MAR26-65000-C", OrderSide.Sell, 0.5m, 900m))
            .SetExcluded(1, true);
        var text = OptionWorkspaceLink.Encode(ws);
        // Fields are version, upper-cased underlying and price, then one group per leg: symbol,
        // side letter, quantity, custom entry (empty if unset), market price and excluded flag.
        Assert.Equal("BLZSW1|BTC|61000|BTC-27MAR26-60000-C,B,0.5,2400,2500,0;BTC-27MAR26-65000-C,S,0.5,,900,1", text);

        Assert.True(OptionWorkspaceLink.TryDecode(text, out var back, out var error), error);
        Assert.Equal(ws.Legs, back!.Legs);
        // The decoded workspace carries USDC as its settle coin.
        Assert.Equal((ws.Underlying, ws.UnderlyingPrice, "USDC"), (back.Underlying, back.UnderlyingPrice, back.SettleCoin));

        Assert.False(OptionWorkspaceLink.TryDecode(text.Replace("|61000|", "|x|"), out var none, out error));
        Assert.Null(none);
        // The error message quotes the bad field in «».
        Assert.Contains("«x»", error);
        Assert.False(OptionWorkspaceLink.TryDecode(text.Replace(",S,", ",Q,"), out _, out error));
        // Any prefix other than the known version is rejected.
        Assert.False(OptionWorkspaceLink.TryDecode("BLZSW9|BTC||", out _, out _));
    }

    [Fact]
    public void WorkspaceLink_RoundTripOfTsetmcLegs()
    {
        var ws = Workspace();
        Assert.True(OptionWorkspaceLink.TryDecode(OptionWorkspaceLink.Encode(ws), out var back, out var error), error);
        Assert.Equal(ws.Legs.Select(l => (l.Symbol, l.Shape, l.Underlying, l.MarketPremium)), back!.Legs.Select(l => (l.Symbol, l.Shape, l.Underlying, l.MarketPremium)));
    }

    [Fact]
    public void StrategyLinkId_ForLegAndBack()
    {
        var id = OptionStrategyLinkId.NewStrategyId();
        var leg = OptionStrategyLinkId.ForLeg(id, 2);
        // Leg ids take the form BLZS-{strategy id}-{leg number}.
        Assert.Equal($"BLZS-{id}-2", leg);
        Assert.True(OptionStrategyLinkId.IsStrategyLeg(leg));
        Assert.Equal(id, OptionStrategyLinkId.ExtractStrategyId(leg));
        // A non-conforming middle part yields no strategy id.
        Assert.Null(OptionStrategyLinkId.ExtractStrategyId("BLZS-short-1"));
        // Leg numbers start at 1, so 0 throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => OptionStrategyLinkId.ForLeg(id, 0));
    }

    // ---- error paths ----

    [Fact]
    public void EmptyChainsAndBadShapes()
    {
        var criteria = TsetmcScanDefaults.Criteria(1000m);
        // An empty chain returns the shared Empty instance.
        Assert.Same(OptionScanResult.Empty, OptionStrategyScanner.Scan("خودرو", [], TickersByExpiry(), 3000m, criteria, Today));
        // Custom target mode with the default criteria throws instead of scanning.
        Assert.Throws<ArgumentException>(() => OptionStrategyScanner.Scan("خودرو", f.Chain, TickersByExpiry(), 3000m, criteria with { TargetMode = OptionScanTargetMode.Custom }, Today));
        // The expiry is 38 days out, beyond the 10-day limit, so nothing is evaluated.
        Assert.Equal(0, OptionStrategyScanner.Scan("خودرو", f.Chain, TickersByExpiry(), 3000m, criteria with { MaxDaysToExpiry = 10 }, Today).Evaluated);

        // Reversed strikes still build, but the plan carries one problem and cannot be executed.
        var wrong = OptionStrategyPlanBuilder.Build(OptionStrategyCatalog.Get(OptionStrategyKind.BullCallSpread), "خودرو", [Expiry], [3000m, 2800m], 1000m, f.Chain, f.Tickers);
        Assert.False(wrong.IsExecutable);
        Assert.Single(wrong.Problems);
        var unlisted = OptionStrategyPlanBuilder.Build(OptionStrategyCatalog.Get(OptionStrategyKind.BullCallSpread), "خودرو", [Expiry], [2800m, 2900m], 1000m, f.Chain, f.Tickers);
        // Strike 2900 is not listed, so only the 2800 leg is built.
        Assert.Single(unlisted.Legs);

        Assert.False(OptionStrategyMath.Compute(wrong).IsPayoffValid);
        // With zero as the fifth argument, the radar returns no top picks.
        Assert.Empty(OptionRadarScanner.Scan([new(OptionStrategyKind.BullCallSpread, true, "")], "خودرو", f.Chain, TickersByExpiry(), 0m, 1000m, Today).Top);
        Assert.Throws<ArgumentOutOfRangeException>(() => OptionProjection.Project(Workspace(), Today, 0m));
        // A zero range percentage throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => OptionTimeMatrixBuilder.Build(Workspace(), Today, [3000m], 0m));
        Assert.Throws<ArgumentOutOfRangeException>(() => OptionStrategyCatalog.Get((OptionStrategyKind)999));
        Assert.False(TsetmcOptionSymbol.TryParse("123-20260218-۲۸۰۰-C", out _)); // Persian digits in the strike
        Assert.False(TsetmcOptionSymbol.TryParse("۱۲۳-20260218-2800-C", out _)); // Persian digits in the underlying code
        Assert.False(OptionSymbol.TryParse("BTC-۸FEB26-60000-C", out _)); // Persian digit in the expiry
        Assert.False(OptionSymbol.TryParse("BTC-۲۶0606-60000-C", out _)); // Persian digits in the YYMMDD expiry
    }
}
