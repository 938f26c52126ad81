/*
 * Checks each job of the library against candle sets from Bars whose swings, gaps and breaks are
 * known in advance, so every expected price, index and count can be traced back to the waypoints
 * or OHLC groups. Most tests build candles, call one static detector or engine and compare a tuple
 * of results. Several run a second case, such as a mirrored series, a stricter option or a filter,
 * and show that the result flips or narrows. LiqSettings is shared by the two liquidity-reversal
 * tests.
 */
using System.Text.Json;
using BELVEMEX.AI.Enterprise.Database.Models;
using BELVEMEX.AI.Enterprise.Library;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Indicators;
using BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;
using BELVEMEX.AI.Enterprise.Library.Services.Reliability;
using Xunit;
using static Library.Tests.Bars;

namespace Library.Tests;

/// <summary>One test per job of the library.</summary>
public class JobTests
{
    /// <summary>
    /// The engine test also turns off previous-day levels with a with-expression; the scanner test
    /// uses these settings unchanged.
    /// </summary>
    internal static readonly LiquidityReversalSettings LiqSettings = new()
    {
        PivotLegs = 2, ShiftMode = StructureShiftMode.Cisd, UsePremiumDiscount = false,
        UsePreviousWeek = false, UsePreviousKillZone = false
    };

    [Fact]
    public void FairValueGaps_CarryMitigationAndStatistics()
    {
        // Candle 0's high 101 and candle 2's low 102 leave a bullish gap of 101–102. Candle 3's
        // low 103 above candle 5's high 100.2 leaves a bearish gap of 100.2–103.
        var cs = new List<CandleDto>().Add(100, 101, 99, 100.5m, 100.5m, 104, 100.4m, 103.8m, 103.8m, 105, 102, 104.5m,
            104.5m, 104.8m, 103, 103.2m, 103.2m, 103.4m, 99.5m, 99.8m, 99.8m, 100.2m, 98.5m, 99);

        var gaps = TechnicalIndicators.FindFairValueGapsWithMitigationStatus(cs);

        Assert.Equal(2, gaps.Count);
        // The bullish gap is dated by its middle candle 1, and candle 4's low of 99.5 lies below
        // its bottom of 101. The bearish gap is dated by candle 4 and has no later candle.
        Assert.Equal((T0 + H, GapType.Bullish, 101m, 102m, true), (gaps[0].StartTime, gaps[0].Type, gaps[0].BottomPrice, gaps[0].TopPrice, gaps[0].IsMitigated));
        Assert.Equal((T0 + 4 * H, GapType.Bearish, 100.2m, 103m, false), (gaps[1].StartTime, gaps[1].Type, gaps[1].BottomPrice, gaps[1].TopPrice, gaps[1].IsMitigated));
        var st = TechnicalIndicators.CalculateGapStatistics(gaps);
        // The gap sizes are 1 and 2.8, so the average is (1 + 2.8) / 2 = 1.9.
        Assert.Equal((2, 1, 1, 1.9m, 2.8m, 1m), (st.TotalCount, st.BullishCount, st.BearishCount, st.AverageSize, st.LargestGapSize, st.SmallestGapSize));
    }

    [Fact]
    public void MarketStructure_LabelsSwings()
    {
        // Up's mid of 104 at candle 4 gives the high 105, and its mid of 102 at candle 6 gives the
        // low 101. The trough at candle 24 has no two candles after it and yields no point.
        var up = TechnicalIndicators.DetectMarketStructure(Up, 2);
        Assert.Equal("FH105 FL101 HH107 HL103 HH109 HL105 HH111", string.Join(" ", up.Select(p => $"{p.Structure}{p.Price}")));
        Assert.Equal([4, 6, 10, 12, 16, 18, 22], up.Select(p => p.CandleIndex));
        Assert.True(up.All(p => p.Type == (p.Structure is StructureType.FH or StructureType.HH ? SwingType.High : SwingType.Low)));

        // Mirroring around 210 maps a high h to a low of 210 − h, so the high 105 becomes the
        // first low, 105, and the low 101 becomes the first high, 109.
        var down = TechnicalIndicators.DetectMarketStructure(Up.Mirror(210), 2);
        Assert.Equal("FL105 FH109 LL103 LH107 LL101 LH105 LL99", string.Join(" ", down.Select(p => $"{p.Structure}{p.Price}")));
        Assert.Equal("نزولی", TechnicalIndicators.CalculateMarketStructureStatistics(down).DominantTrend);

        // Two rising highs and two rising lows: each kind's one comparison rises, a majority.
        var two = new MarketStructureIndicatorBlock().Evaluate(Up.Take(15).ToList(), new() { ["swingStrength"] = 2 });
        // Take(15) keeps candles 0–14. The swings at 4, 6, 10 and 12 each have two candles on both
        // sides, which gives two highs and two lows.
        Assert.Equal((2, 2, "Bullish"), (two.Fields["HighCount"], two.Fields["LowCount"], two.Fields["Trend"]));
    }

    [Fact]
    public void BosChochAndMss_FollowTheBreaks()
    {
        // Reversal rises to a mid of 110 at candle 22 and falls to 103 at candle 29, a low of 102.
        // It then climbs to 107 at candle 33, drops to 99 at candle 41 and ends at 101 at candle
        // 43.
        var cs = Reversal;
        var bos = TechnicalIndicators.DetectBreakOfStructure(cs, 2);
        // Candle 15 closes at 107.5, above candle 10's high of 107. Candle 21 closes at 109.5,
        // above candle 16's high of 109. Candle 38, falling to a mid of 102, closes at 101.5,
        // below candle 29's low of 102.
        Assert.Equal("15 Bullish 107, 21 Bullish 109, 38 Bearish 102", string.Join(", ", bos.Select(b => $"{b.CandleIndex} {b.Type} {b.Price}")));

        var choch = Assert.Single(TechnicalIndicators.DetectCHOCH(cs, 2));
        // The bearish break at candle 38 follows the up trend, so it is also the single CHOCH, and
        // the trend ends down.
        Assert.Equal((38, CHOCHType.BearishReversal, 102m, "صعودی"), (choch.CandleIndex, choch.Type, choch.Price, choch.PreviousTrend));
        Assert.Equal("نزولی", TechnicalIndicators.AnalyzeMarketStructure(cs, 2).CurrentTrend);
        // Bearish breaks, then three bullish ones: the second bullish break flips the trend, so only the first is a reversal.
        Assert.Equal([38], TechnicalIndicators.DetectCHOCH(Reversal.Mirror(210).Walk(110, 106, 114, 110, 118, 115), 2).Select(c => c.CandleIndex));

        // Structure-break MSS: the close above the first high (105) at candle 9, zone from that swing to the break.
        var mss = TechnicalIndicators.DetectStructureBreakShifts(cs, H, 2);
        // Candle 9 has a mid of 105 and closes at 105.5, above candle 4's high of 105. Its own
        // high is 106, and 101 is candle 6's low.
        Assert.Equal((T0 + 9 * H, MssType.Bullish, 101m, 106m), (mss[0].StartTime, mss[0].Type, mss[0].LowPrice, mss[0].HighPrice));
        Assert.Contains(mss, m => m.Type == MssType.Bearish && m.StartTime == T0 + 38 * H);

        // Outside-bar MSS: only candle 19 of the ICT set has a higher high and a lower low than the one before.
        var outside = Assert.Single(TechnicalIndicators.DetectMarketStructureShifts(Ict, H));
        // Candle 19 spans 104.8–108, while candle 18 (mid 106) spans only 105–107, and that wider
        // span is the zone.
        Assert.Equal((T0 + 19 * H, MssType.Bullish, 104.8m, 108m), (outside.StartTime, outside.Type, outside.LowPrice, outside.HighPrice));
    }

    [Fact]
    public void OrderBlocks_CarryMitigationByConsumptionMode()
    {
        // Candle 7 sits before the gap 103.5–104.5 (candles 7–9); the high at 112 confirms it; the fall to 104 wicks into it.
        var cs = Mids(100, 104, 102).Add(102, 103.5m, 101.8m, 102.2m, 102.2m, 106, 102, 105.8m, 105.8m, 107.5m, 104.5m, 107).Walk(108, 112, 104);

        // After candles 7–9 the walk climbs to a mid of 112 at candle 14 and falls to 104 at
        // candle 22. The block runs from candle 7's close of 102.2 to its high of 103.5.
        var ob = Assert.Single(TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(cs, 2));
        Assert.Equal((7, OrderBlockType.Bullish, 102.2m, 103.5m, 14), (ob.CandleIndex, ob.Type, ob.BottomPrice, ob.TopPrice, ob.StructureConfirmationIndex));
        Assert.True(ob.IsMitigated);
        // Candle 22's low of 103 reaches 0.5 into the block from its top of 103.5. Over the
        // block's height of 1.3, that is about 38.5%.
        Assert.Equal(0.5m / 1.3m * 100m, ob.MitigationPercent);

        var strict = Assert.Single(TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(cs, 2, consumptionType: OrderBlockConsumptionType.FullCandleBreak));
        // Under FullCandleBreak the block stays unmitigated, because the lowest later low, 103,
        // never reaches the bottom of 102.2.
        Assert.False(strict.IsMitigated);
    }

    [Fact]
    public void Trendlines_JoinTheLastSwingsAndBreak()
    {
        var lines = TechnicalIndicators.DetectTrendlines(Up, 2);
        var sup = lines.Single(l => l.Type == TrendlineType.Support);
        var res = lines.Single(l => l.Type == TrendlineType.Resistance);
        // Support joins the last swing lows, 103 at candle 12 and 105 at candle 18. Resistance
        // joins the highs 109 at candle 16 and 111 at candle 22. Both lines rise, so their end
        // prices lie past the second points.
        Assert.Equal((103m, 105m, false), (sup.StartPrice, sup.Point2.Price, sup.IsBroken));
        Assert.Equal((109m, 111m, false), (res.StartPrice, res.Point2.Price, res.IsBroken));
        Assert.True(sup.EndPrice > 105m && res.EndPrice > 111m);

        // Walk(100) puts its first waypoint straight after the mid of 108, adding one candle with
        // a low of 99 far below the support.
        var broken = TechnicalIndicators.DetectTrendlines(Up.Walk(100), 2).Single(l => l.Type == TrendlineType.Support);
        Assert.True(broken.IsBroken);
    }

    [Fact]
    public void ZigZag_TrendServiceAndSnapshot()
    {
        var zz = TechnicalIndicators.CreateZigZag(Up, 2);
        // Up's seven swings give seven points and six lines joining neighbours. The first line
        // runs from the high 105 to the low 101.
        Assert.Equal(7, zz.Points.Count);
        Assert.Equal(6, zz.Lines.Count);
        Assert.Equal((105m, 101m), (zz.Lines[0].StartPrice, zz.Lines[0].EndPrice));

        var r = ZigZagTrendService.Evaluate(Up, KlineInterval.OneHour, 2);
        Assert.Equal((ZigZagTrend.Up, true, SetupDirection.Long), (r.Direction, r.IsConfirmed, r.ToSetupDirection()));
        Assert.Equal([109m, 111m], r.InpTf.RecentHighs.Select(p => p.Price));

        var json = ZigZagSnapshotJson.Serialize(r);
        using var doc = JsonDocument.Parse(json);
        Assert.Equal("Up", doc.RootElement.GetProperty("Direction").GetString());
        Assert.Equal("OneHour", doc.RootElement.GetProperty("InpTf").GetProperty("Timeframe").GetString());
    }

    [Fact]
    public void PremiumDiscount_SplitsTheLastSwingRange()
    {
        var pd = TechnicalIndicators.CalculatePremiumDiscount(Up, 2)!;
        // The last swing high is 111 at candle 22 and the last swing low is 105 at candle 18. The
        // equilibrium is their midpoint: (111 + 105) / 2 = 108.
        Assert.Equal((111m, 105m, 108m, 22, 18), (pd.HighPrice, pd.LowPrice, pd.Equilibrium, pd.HighCandleIndex, pd.LowCandleIndex));
    }

    [Fact]
    public void EmaAndAtr()
    {
        var cs = Mids(100, 114); // closes 100.5 .. 114.5, every true range 2
        // With a weight of 2 / (3 + 1) = 0.5, an EMA of closes rising by 1 per candle settles one
        // below the close: 114.5 − 1 = 113.5.
        Assert.Equal(113.5m, TechnicalIndicators.CalculateEma(cs, 3));
        // Each candle's high-low range is 2. The previous close, half a point below the new mid,
        // lies inside that range, so every true range is 2.
        Assert.Equal(2m, TechnicalIndicators.CalculateAtr(cs, 14));
    }

    [Fact]
    public void MultiTimeframeTrend_WeighsTimeframes()
    {
        var aligned = TechnicalIndicators.AnalyzeMultiTimeframeTrend(new Dictionary<KlineInterval, IReadOnlyList<CandleDto>>
        { [KlineInterval.OneHour] = Up, [KlineInterval.FourHours] = Up }, 2);
        // The four-hour entry comes first in TimeframeTrends, although the dictionary lists the
        // one-hour entry first.
        Assert.Equal((TrendDirection.Bullish, TrendAlignment.FullAlignment), (aligned.OverallDirection, aligned.Alignment));
        Assert.Equal(KlineInterval.FourHours, aligned.TimeframeTrends[0].Interval);

        var mixed = TechnicalIndicators.AnalyzeMultiTimeframeTrend(new Dictionary<KlineInterval, IReadOnlyList<CandleDto>>
        { [KlineInterval.OneHour] = Up, [KlineInterval.FourHours] = Up.Mirror(210) }, 2);
        // With the one-hour trend up and the four-hour trend down, the overall direction follows
        // the four-hour trend.
        Assert.Equal((TrendDirection.Bearish, TrendAlignment.Conflicting), (mixed.OverallDirection, mixed.Alignment));
    }

    [Fact]
    public void IctStrategyEngine_BuildsALongSignal()
    {
        // The stop distance, 108.5 − 104.2575 = 4.2425, is about 3.9% of the entry, under the 5%
        // risk cap passed here.
        var r = IctStrategyEngine.Evaluate(Ict, strength: 2, maxRiskPercent: 5m, useEma200Filter: false, skipKillZoneFilter: true);

        Assert.True(r.AllStepsConfirmed);
        var s = r.Signal!;
        Assert.Equal((TradingSetupType.IctStrategy, SetupDirection.Long), (s.SetupType, s.Direction));
        Assert.Equal(108.5m, s.SuggestedEntry);                      // middle of the gap 108–109
        // 108.5 × 0.005 = 0.5425, so the stop is 104.2575.
        Assert.Equal(104.8m - 108.5m * 0.005m, s.SuggestedStopLoss); // below the MSS low with a 0.5% buffer
        Assert.Equal(2m, s.RiskRewardRatio);
        // The gap's bottom is candle 19's high of 108, and its top is candle 21's low of 109.
        Assert.Equal(108m, s.SetupMetadata["FvgBottom"]);
    }

    [Fact]
    public void IctPipeline_RunsTheHandedInModulesInOrder()
    {
        var ran = new List<IctPhase>();
        // Modules are listed in reverse phase order, and only the kill-zone module returns false.
        // The ascending order recorded in ran therefore shows that the pipeline runs by phase, not
        // by list position.
        var modules = Enum.GetValues<IctPhase>().Reverse().Select(p => new Module(p, ran, p != IctPhase.Step2_KillZone)).ToList();
        IctPipelineContext Ctx() => new()
        {
            Candles = Up, CurrentCandleTimeUtc = DateTime.UtcNow, Symbol = "BTCUSDT", TimeframeStr = "1h", Parameters = new BacktestParameters()
        };

        // With no step-2 module, the run goes from step 1 straight to step 3.
        var all = new IctPipeline(modules.Where(m => m.Phase != IctPhase.Step2_KillZone)).Run(Ctx(), IctPhaseFlags.All);
        Assert.Equal([1, 3, 4, 5, 6, 7], ran.Select(p => (int)p));
        Assert.Equal("ran 7", all.Step7_Signal.Description);

        ran.Clear();
        // Step 3 is off, so steps 4 and on are skipped; step 2 returns false and stops the run.
        var r = new IctPipeline(modules).Run(Ctx(), IctPhaseFlags.All & ~IctPhaseFlags.SwingLevel);
        Assert.Equal([IctPhase.Step1_Trend, IctPhase.Step2_KillZone], ran);
        Assert.Equal(("ran 2", false), (r.Step2_KillZone.Description, r.Step2_KillZone.IsConfirmed));
        // Step 3 never ran, so its result stays unconfirmed.
        Assert.False(r.Step3_SwingLevel.IsConfirmed);
    }

    sealed class Module(IctPhase phase, List<IctPhase> ran, bool pass) : IIctPhaseModule
    {
        public IctPhase Phase => phase;
        public bool Evaluate(IctPipelineContext ctx)
        {
            ran.Add(phase);
            ctx.Result.SetPhase(phase, new IctStrategyEngine.IctStepResult { IsConfirmed = pass, Description = $"ran {(int)phase}" });
            return pass;
        }
    }

    [Fact]
    public void TradingSetupDetector_ScansAllSetups()
    {
        var scan = TradingSetupDetector.ScanAllSetupsWithEvaluation(Ict, strength: 2, symbol: "BTCUSDT", timeframe: "1h",
            ictMaxRiskPercent: 5m, useEma200Filter: false, skipKillZoneFilter: true);

        Assert.Contains(scan.Signals, s => s.SetupType == TradingSetupType.IctStrategy && s.SuggestedEntry == 108.5m);
        Assert.Contains(scan.Signals, s => s.SetupType == TradingSetupType.FvgRebalance && s.Direction == SetupDirection.Long);
        Assert.All(scan.Signals, s => Assert.Equal("BTCUSDT", s.Symbol));
        Assert.NotNull(scan.IctEvaluation?.Signal);

        // enabledSetups limits the scan to the listed types, so only the FVG rebalance signal
        // comes back.
        var only = TradingSetupDetector.ScanAllSetupsWithEvaluation(Ict, strength: 2, ictMaxRiskPercent: 5m, useEma200Filter: false,
            skipKillZoneFilter: true, enabledSetups: new HashSet<TradingSetupType> { TradingSetupType.FvgRebalance });
        Assert.Equal([TradingSetupType.FvgRebalance], only.Signals.Select(s => s.SetupType));
    }

    [Fact]
    public void TradingSetupDetector_KeepsTheIctSnapshot()
    {
        // The ICT signal carries no symbol; the scan gives it one and keeps step 1's zig-zag snapshot (trend up).
        var scan = TradingSetupDetector.ScanAllSetupsWithEvaluation(Ict, strength: 2, symbol: "BTCUSDT", ictMaxRiskPercent: 5m,
            useEma200Filter: false, skipKillZoneFilter: true, trendMode: TrendDetectionMode.ZigZag, zigZagStrength: 2,
            enabledSetups: new HashSet<TradingSetupType> { TradingSetupType.IctStrategy });
        var s = Assert.Single(scan.Signals);
        using var doc = JsonDocument.Parse(s.ZigZagSnapshotJson!);
        Assert.Equal(("BTCUSDT", "Up"), (s.Symbol, doc.RootElement.GetProperty("Direction").GetString()));
    }

    [Fact]
    public void TradingSetupDetector_FindsABosObContinuation()
    {
        // The block 102.2–103.5 of OrderBlocks_CarryMitigationByConsumptionMode, then a close above the high 113 (a BOS)
        // and a fall held above the block; the last close 103.55 is within 5% of the block's range above it.
        var cs = Mids(100, 104, 102).Add(102, 103.5m, 101.8m, 102.2m, 102.2m, 106, 102, 105.8m, 105.8m, 107.5m, 104.5m, 107)
            .Walk(108, 112, 109, 116, 105).Add(104.5m, 104.6m, 103.52m, 103.55m);
        // Candle 21 (mid 113) closes at 113.5, above candle 14's high of 113. Entry is the block
        // top, 103.5. The stop is 102.2 − 0.1 × 1.3 = 102.07, and the first target is the broken
        // high, 113.
        var s = TradingSetupDetector.DetectBosObContinuation(cs, 2)!;
        Assert.Equal((SetupDirection.Bullish, 103.5m, 102.07m, 113m), (s.Direction, s.SuggestedEntry, s.SuggestedStopLoss, s.SuggestedTakeProfit1));
    }

    [Fact]
    public void SetupEvaluator_MatchesJsonConditions()
    {
        // Fills the static indicator registry before the JSON conditions name BOS and
        // MarketStructure.
        IndicatorRegistry.RegisterDefaults();
        var version = new TradingSetupVersion
        {
            Id = 7,
            EntryRulesJson = """{"conditions":[{"indicator":"BOS","field":"Direction","operator":"==","value":"Bullish","required":true,"label":"BOS"},{"indicator":"MarketStructure","field":"Trend","value":"Bullish","label":"MS"}]}""",
            ExitRulesJson = """{"stopLoss":{"ref":"BOS.Level","offset":3}}"""
        };

        var s = SetupEvaluator.Evaluate(Up, version, new TradingSetup { Name = "BOS + OB" }, "BTCUSDT", "1h", 2)!;

        Assert.Equal((TradingSetupType.BosObContinuation, SetupDirection.Long, 7), (s.SetupType, s.Direction, s.SetupVersionId));
        // Entry is 107.5, the close of Up's last, falling candle. The stop is the BOS level 109
        // (broken at candle 21) minus the offset of 3. A risk of 1.5 gives 107.5 + 2 × 1.5 =
        // 110.5, and 111 is the last swing high.
        Assert.Equal((107.5m, 106m, 111m, 110.5m), (s.SuggestedEntry, s.SuggestedStopLoss, s.SuggestedTakeProfit1, s.SuggestedTakeProfit2!.Value));
        // (111 − 107.5) / 1.5 = 2.33, and both conditions hold, so two of two confirmations.
        Assert.Equal((2, 2, 2.33m), (s.ConfirmationCount, s.MaxConfirmations, s.RiskRewardRatio));
    }

    [Fact]
    public void LiquidityReversalEngine_SignalsBothWays()
    {
        // A level at 109 equals the low of candle 56 (mid 110), where the down walk ends.
        var level = new LiquidityLevel(LiquidityLevelKind.OrderBlock, 109m, null, "OB", "1h");
        var settings = LiqSettings with { UsePreviousDay = false };

        var buy = LiquidityReversalSetupEngine.Evaluate(new() { Candles = Liquidity, ExternalLevels = [level] }, settings);
        Assert.Equal((LiquidityReversalState.Signal, MarketTrend.Down, SetupDirection.Long), (buy.State, buy.Trend, buy.Direction));
        // 110.8 is candle 57's high and 112.9 is candle 59's low. Candle 60's low of 112.5 comes
        // back into the gap. Candle 61 closes at 117, above candle 60's high of 116.2.
        Assert.Equal((117m, 110.8m, 110.8m, 112.9m), (buy.SignalPrice, buy.SuggestedStopLoss, buy.FvgBottom, buy.FvgTop));
        // Candle 61 opens at T0 + 61H, so this is the end of that candle.
        Assert.Equal(T0 + 62 * H, buy.SignalTime);
        Assert.Same(level, buy.TouchedLevel);
        Assert.Equal([SetupStageStatus.Confirmed, SetupStageStatus.Confirmed, SetupStageStatus.Confirmed, SetupStageStatus.Confirmed,
            SetupStageStatus.Off, SetupStageStatus.Confirmed], buy.Stages.Select(s => s.Status));

        // Mirroring around 250 turns the level 109 into 141. The short side mirrors the long: 250
        // − 117 = 133 and 250 − 110.8 = 139.2.
        var sell = LiquidityReversalSetupEngine.Evaluate(new() { Candles = Liquidity.Mirror(250), ExternalLevels = [level with { Price = 141m }] }, settings);
        Assert.Equal((LiquidityReversalState.Signal, MarketTrend.Up, SetupDirection.Short, 133m, 139.2m),
            (sell.State, sell.Trend, sell.Direction, sell.SignalPrice, sell.SuggestedStopLoss));
    }

    [Fact]
    public async Task LiquidityReversalScanner_ScansThroughTheFetcher()
    {
        var fetcher = new FixedFetcher(new() { ["AAA"] = Liquidity, ["BBB"] = Liquidity.Mirror(250) });
        var clock = DateTimeOffset.FromUnixTimeSeconds(Liquidity[^1].Time + H); // the last candle has closed
        var seen = new List<int>();

        // Symbols go in as BBB, then AAA. The fixed clock delegate keeps the result independent of
        // the real time.
        var rows = await new LiquidityReversalScanner(fetcher, null, () => clock)
            .ScanAsync(["BBB", "AAA"], KlineInterval.OneHour, LiqSettings, progress: new SyncProgress(seen));

        // Rows come back as AAA, BBB, the reverse of the input order.
        Assert.Equal(["AAA", "BBB"], rows.Select(r => r.Symbol));
        Assert.All(rows, r => Assert.Equal((LiquidityReversalState.Signal, 0), (r.State, r.Rank)));
        // The engine says Buy/Sell; the scanner maps Long/Short, the same members.
        Assert.Equal(["خرید", "فروش"], rows.Select(r => r.Direction));
        // AAA holds the unmirrored set, so its row repeats the engine's signal 117 and stop 110.8.
        // Its last price is the final close, 117.
        Assert.Equal((117m, 110.8m, 117m), (rows[0].SignalPrice, rows[0].SuggestedStopLoss, rows[0].LastPrice));
        // Order() sorts the values, so the assert does not depend on the order of the reports.
        // There are two values for two symbols.
        Assert.Equal([1, 2], seen.Order());
    }

    internal sealed class SyncProgress(List<int> seen) : IProgress<int>
    {
        /// <summary>
        /// Report adds the value at once under a lock on the list. Progress&lt;T&gt;, by contrast,
        /// may run its handler later on a captured context.
        /// </summary>
        public void Report(int value) { lock (seen) seen.Add(value); }
    }

    [Fact]
    public void HtfStructureContext_BuildsFromHigherTimeframeCandles()
    {
        // The waypoints run 100, 98, 104, 102 and so on, so the legs alternate −2 and +6. 35 legs
        // of 2 and 34 legs of 6 add 274 candles to the first, 275 in all.
        var cs = Mids(Enumerable.Range(0, 70).Select(i => 100m + 2 * i - i % 2 * 4).ToArray()); // down 2, up 6: 275 candles

        var ctx = HtfStructureContextBuilder.Build(cs, KlineInterval.FourHours, "BTCUSDT", 2);
        Assert.True(cs.Count >= 200 && ctx.IsValid);
        Assert.Equal((cs.Count, cs[^1].Close, SetupDirection.Long), (ctx.CandleCount, ctx.LastClosePrice, ctx.TrendDirection));
        // Worked out from the closes apart from the code: seeded with the mean of the first 200 closes (148.5), then 2/201 a close.
        Assert.Equal(185.991126m, Math.Round(ctx.Ema200!.Value, 6));
        Assert.Equal(68, ctx.SwingPoints.Count); // every turn but the last: 34 peaks and 34 troughs

        // The cut-off is candle 20's open time in milliseconds. It keeps 21 candles, fewer than an
        // EMA-200 needs, and both the EMA and the trend come back null.
        var early = HtfStructureContextBuilder.BuildUpTo(cs, (T0 + 20 * H) * 1000, KlineInterval.FourHours, "BTCUSDT", 2);
        Assert.Equal((21, null, null, true), (early.CandleCount, early.Ema200, early.TrendDirection, early.IsValid));
    }

    [Fact]
    public void SignalPnl_DeductsFeesOnBothSides()
    {
        // The gross is (110 − 100) × 2 = 20, which is 10% of the 200 notional. With 10 as the
        // fourth argument the percent is 100.
        var r = SignalPnlCalculationService.Calculate(100m, 110m, 2m, 10, isLong: true);
        // The cost of 0.231 is 0.055% of 200 + 220. Net is 20 − 0.231 = 19.769, and 19.769 / 200 ×
        // 1000 = 98.845.
        Assert.Equal((20m, 100m, 0.231m, 19.769m, 98.845m, true), (r.GrossPnl, r.PnlPercent, r.TradeCost, r.NetPnl, r.NetPnlPercent, r.IsNetProfit));

        var s = SignalPnlCalculationService.Calculate(100m, 110m, 2m, 10, isLong: false, entryFeeRate: 0m, exitFeeRate: 0m);
        Assert.Equal((-20m, -100m, false), (s.NetPnl, s.NetPnlPercent, s.IsNetProfit));
        // 0.055% of the 200 notional is 0.11, and counted for both sides it makes 0.22.
        Assert.Equal(0.22m, SignalPnlCalculationService.EstimateTradeCost(100m, 2m));
    }

    [Fact]
    public void CandleAggregator_ResamplesIntoAlignedBuckets()
    {
        // Six five-minute candles, i = 2 to 7, sit at T0 + 600 to T0 + 2100. Each has open 100 +
        // i, high 110 + i, low 90 + i, close 101 + i and volume 1.
        var five = Enumerable.Range(2, 6).Select(i => new CandleDto(T0 + i * 300, 100 + i, 110 + i, 90 + i, 101 + i, 1)).ToList();

        var r = CandleAggregator.ResampleCandles(five, KlineInterval.FifteenMinutes);

        // Buckets start at multiples of 900 seconds. Candle 2 alone fills T0, candles 3–5 fill T0
        // + 900, and candles 6–7 fill the last bucket.
        Assert.Equal(3, r.Count);
        Assert.Equal(new CandleDto(T0, 102, 112, 92, 103, 1), r[0]);
        Assert.Equal(new CandleDto(T0 + 900, 103, 115, 93, 106, 3), r[1]);
        Assert.Equal(new CandleDto(T0 + 1800, 106, 117, 96, 108, 2), r[2]);
    }

    [Fact]
    public void ConsumedFvgTracker_MarksEachGapOnce()
    {
        var signal = IctStrategyEngine.Evaluate(Ict, strength: 2, maxRiskPercent: 5m, useEma200Filter: false, skipKillZoneFilter: true).Signal!;
        var tracker = new ConsumedFvgTracker();

        // The key joins the gap's bottom 108 and top 109 with an underscore.
        Assert.Equal("108_109", ConsumedFvgTracker.BuildKey(signal));
        Assert.False(tracker.IsConsumedForSignal(signal));
        Assert.True(tracker.MarkConsumedForSignal(signal));
        Assert.False(tracker.MarkConsumed("108_109"));
        Assert.True(tracker.IsConsumed("108_109"));
        // Gaps that agree to two decimals are still two gaps.
        Assert.False(tracker.IsConsumedForSignal(new TradingSetupSignal { SetupMetadata = { ["FvgBottom"] = 108.004m, ["FvgTop"] = 109m } }));
        Assert.Null(ConsumedFvgTracker.BuildKey(new TradingSetupSignal()));
        Assert.False(tracker.MarkConsumed(" "));
        // Only 108_109 was stored: the second mark and the blank key both added nothing.
        Assert.Equal(1, tracker.Count);
    }
}
