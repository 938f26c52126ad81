/*
 * Checks the library's edge rules against the shared candle series from Bars (Up, Ict, Liquidity,
 * Mids, T0, H) and JobTests.LiqSettings. Empty or short input must give empty, null, Unknown or
 * NotEnoughData results rather than partial ones. The ICT engine, the rule-based setup evaluator
 * and the liquidity-reversal engine and scanner must stop where a gate fails. Each fact that
 * evaluates setup rules calls IndicatorRegistry.RegisterDefaults itself, so it works whatever
 * order the facts run in. The expected prices are traced from the fixed Bars data, so changing
 * that data changes them.
 */
using BELVEMEX.AI.Enterprise.Database.Models;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Indicators;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;
using Xunit;
using static Library.Tests.Bars;
using TI = BELVEMEX.AI.Enterprise.Library.Services.TechnicalIndicators;

namespace Library.Tests;

/// <summary>The rules and error paths the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Each call gets a prefix of the rising Up series just short of what it needs, so the fact
    /// pins the minimum input size of each entry point.
    /// </summary>
    [Fact]
    public void EmptyOrShortInput_GivesEmptyResults()
    {
        // Copies the first n candles of Up into a new list, so every call below gets its own
        // prefix of the same series.
        List<CandleDto> Take(int n) => Up.Take(n).ToList();
        // Two candles are too few for the gap search, so the list comes back empty rather than
        // null.
        Assert.Empty(TI.FindFairValueGapsWithMitigationStatus(Take(2)));
        Assert.Equal(0, TI.CalculateGapStatistics([]).TotalCount);
        Assert.Empty(TI.DetectMarketStructure(Take(4), 2));      // a swing needs 2 candles each side
        Assert.Empty(TI.DetectBreakOfStructure(Take(6), 2));
        Assert.Empty(TI.DetectOrderBlocksWithMitigationStatus(Take(3), 2));
        Assert.Empty(TI.CreateZigZag(Take(4), 2).Points);
        Assert.Empty(TI.DetectStructureBreakShifts(Up, 0, 2));  // no interval
        // An EMA of period 3 over two candles is null, not an average of the candles there are.
        Assert.Null(TI.CalculateEma(Take(2), 3));
        Assert.Null(TI.CalculateAtr(Take(14), 14));             // period + 1 candles
        // Four candles at strength 2 give no swing range, so there is no premium or discount zone
        // at all.
        Assert.Null(TI.CalculatePremiumDiscount(Take(4), 2));
        // Eight candles at strength 2 leave too little structure, so the direction is Unknown
        // rather than Range.
        Assert.Equal(TrendDirection.Unknown, TI.DetectTrendFromStructure(Take(8), KlineInterval.OneHour, 2).Direction);
        // An empty timeframe map throws instead of returning an empty analysis.
        Assert.Throws<ArgumentException>(() => TI.AnalyzeMultiTimeframeTrend(new Dictionary<KlineInterval, IReadOnlyList<CandleDto>>()));
        // The pattern `is var z` always matches; it only unpacks Direction and IsConfirmed into
        // one tuple so that a single assertion can check both.
        Assert.Equal((ZigZagTrend.Range, false), (ZigZagTrendService.Evaluate(Take(4), KlineInterval.OneHour, 2) is var z ? (z.Direction, z.IsConfirmed) : default));
        Assert.Empty(CandleAggregator.ResampleCandles([], KlineInterval.OneHour));
        // A zero first argument gives a net PnL of exactly 0m.
        Assert.Equal(0m, SignalPnlCalculationService.Calculate(0m, 110m, 1m, 10, true).NetPnl);

        // No candles at all give an invalid context without throwing.
        Assert.False(HtfStructureContextBuilder.Build([], KlineInterval.OneDay, "X").IsValid);
        var small = HtfStructureContextBuilder.Build(Take(14), KlineInterval.OneDay, "X", 2);
        // Fourteen candles at strength 2 keep their count but yield no swing points, so the
        // context stays invalid.
        Assert.Equal((14, 0, false), (small.CandleCount, small.SwingPoints.Count, small.IsValid));
        // A whitespace-only symbol is refused with ArgumentException even when there are enough
        // candles.
        Assert.Throws<ArgumentException>(() => HtfStructureContextBuilder.Build(Up, KlineInterval.OneDay, " "));

        // Fewer than 15 candles: no scan, no custom setup, and the ICT engine stops at step 1.
        Assert.Empty(TradingSetupDetector.ScanAllSetups(Take(14)));
        // Null input throws ArgumentNullException instead of giving an empty list.
        Assert.Throws<ArgumentNullException>(() => TradingSetupDetector.ScanAllSetupsWithEvaluation(null!));
        IndicatorRegistry.RegisterDefaults();
        Assert.Null(SetupEvaluator.Evaluate(Take(14), Version(BosBullish), new TradingSetup { Name = "x" }, "X", "1h", 2));
        var ict = IctStrategyEngine.Evaluate(Take(14), strength: 2, useEma200Filter: false);
        // With step 1 unconfirmed the engine produces no signal.
        Assert.Equal((false, null), (ict.Step1_Trend.IsConfirmed, ict.Signal));

        var liq = LiquidityReversalSetupEngine.Evaluate(new() { Candles = Take(8) }, JobTests.LiqSettings); // legs 2 need 9
        // Short data leaves stage 0 Waiting; the range case in
        // LiquidityEngine_NeedsATrendAndHonoursKillZones marks it Failed instead.
        Assert.Equal((LiquidityReversalState.NotEnoughData, SetupStageStatus.Waiting), (liq.State, liq.Stages[0].Status));
    }

    /// <summary>
    /// Only the leading run of enabled phases, up to the first missing one, is allowed to run.
    /// </summary>
    [Fact]
    public void IctPhaseFlags_RunOnlyTheUnbrokenPrefix()
    {
        // SwingLevel is missing between KillZone and Mss, which leaves a hole in the set.
        var gap = IctPhaseFlags.Trend | IctPhaseFlags.KillZone | IctPhaseFlags.Mss;
        // Trimming keeps what comes before the hole and drops Mss after it.
        Assert.Equal(IctPhaseFlags.Trend | IctPhaseFlags.KillZone, IctPipeline.TrimSuffixAfterFirstGap(gap));
        // FillPrefix closes the hole instead, adding SwingLevel so that every phase up to Mss is
        // on.
        Assert.Equal(gap | IctPhaseFlags.SwingLevel, gap.FillPrefix());
        // With Trend off the very first phase is missing, so trimming leaves nothing.
        Assert.Equal(IctPhaseFlags.None, IctPipeline.TrimSuffixAfterFirstGap(IctPhaseFlags.All & ~IctPhaseFlags.Trend));
        // HighestEnabled returns 4, the step number of Mss (Step4_Mss). A set ending at Mss cannot
        // produce a trade, while Fvg on its own can.
        Assert.Equal((4, false, true), (gap.HighestEnabled(), gap.CanProduceTrade(), IctPhaseFlags.Fvg.CanProduceTrade()));
    }

    [Fact]
    public void IctStrategyEngine_GatesStopTheRun()
    {
        // Later phases off: they count as confirmed, with no signal.
        var partial = IctStrategyEngine.Evaluate(Ict, strength: 2, maxRiskPercent: 5m, useEma200Filter: false, skipKillZoneFilter: true,
            enabledPhases: IctPhaseFlags.Trend | IctPhaseFlags.KillZone | IctPhaseFlags.SwingLevel);
        // Only phases 1–3 ran, yet the run reports all steps confirmed and a Long direction, with
        // no signal.
        Assert.Equal((true, null, SetupDirection.Long), (partial.AllStepsConfirmed, partial.Signal, partial.SignalDirection));

        // The mirrored set sells.
        var sell = IctStrategyEngine.Evaluate(Ict.Mirror(220), strength: 2, maxRiskPercent: 5m, useEma200Filter: false, skipKillZoneFilter: true);
        // The entry 111.5 equals 220 − 108.5, the long entry seen in
        // IctStrategyEngine_MssInTheNewYorkAfternoon.
        Assert.Equal((SetupDirection.Short, 111.5m), (sell.Signal!.Direction, sell.Signal.SuggestedEntry));

        // Default 3% risk cap: the stop below the MSS low is 3.9% away.
        var risky = IctStrategyEngine.Evaluate(Ict, strength: 2, useEma200Filter: false, skipKillZoneFilter: true);
        // Re-entry passes, but step 7 fails on the risk cap, so there is no signal.
        Assert.Equal((true, false, null), (risky.Step6_Reentry.IsConfirmed, risky.Step7_Signal.IsConfirmed, risky.Signal));

        // The last candle (21:00 New York) is outside every kill zone.
        var late = IctStrategyEngine.Evaluate(Ict, strength: 2, maxRiskPercent: 5m, useEma200Filter: false);
        // The trend passes on its own; only the kill-zone gate fails.
        Assert.Equal((true, false), (late.Step1_Trend.IsConfirmed, late.Step2_KillZone.IsConfirmed));

        // EMA200 filter with fewer than 200 candles fails step 0.
        var ema = IctStrategyEngine.Evaluate(Ict, strength: 2, skipKillZoneFilter: true);
        // The failed step 0 also leaves step 1 unconfirmed, so a gate stops everything after it.
        Assert.Equal((false, false), (ema.Step0_Ema200.IsConfirmed, ema.Step1_Trend.IsConfirmed));
    }

    [Fact]
    public void IctStrategyEngine_StepsCutOffByAGapAreNotConfirmed()
    {
        // Step 3 off: steps 1 and 2 run, step 3 counts as off, steps 4 to 7 were asked for but never ran.
        var r = IctStrategyEngine.Evaluate(Ict, strength: 2, useEma200Filter: false, skipKillZoneFilter: true,
            enabledPhases: IctPhaseFlags.All & ~IctPhaseFlags.SwingLevel);
        // ConfirmedStepCount is 3: steps 1 and 2 ran and step 3 counts as off. AllStepsConfirmed
        // is false because steps 4–7 were wanted but never ran.
        Assert.Equal((false, 3, null), (r.AllStepsConfirmed, r.ConfirmedStepCount, r.Signal));
    }

    [Fact]
    public void IctStrategyEngine_LegacyReentryNeedsAReturnAfterTheGap()
    {
        // Up to candle 23 (close 114.5) nothing came back into the gap 108–109 after its middle and third candles (20, 21).
        var legacy = IctStrategyEngine.Evaluate(Ict.Take(24).ToList(), strength: 2, maxRiskPercent: 5m, useEma200Filter: false,
            skipKillZoneFilter: true, enterOnTouchCe: false, signalFreshnessMaxPct: 0m);
        // The gap step is found, but without a later return into it there is no re-entry.
        Assert.Equal((true, false), (legacy.Step5_Gap.IsConfirmed, legacy.Step6_Reentry.IsConfirmed));
        // A later wick down to the gap's top (109) is a return.
        var back = IctStrategyEngine.Evaluate(Ict.Take(24).ToList().Add(114.5m, 115, 109, 114.8m), strength: 2, maxRiskPercent: 5m,
            useEma200Filter: false, skipKillZoneFilter: true, enterOnTouchCe: false, signalFreshnessMaxPct: 0m);
        // One appended candle is enough to turn re-entry on, with every other setting unchanged.
        Assert.True(back.Step6_Reentry.IsConfirmed);
    }

    [Fact]
    public void IctStrategyEngine_MssInTheNewYorkAfternoon()
    {
        // 15-minute candles: the outside bar (19) at 13:00 New York, the last candle at 14:45, both in the PM kill zone.
        var pm = Ict.Select((c, i) => c with { Time = T0 + 13 * H + (i + 1) * 900 }).ToList();
        var r = IctStrategyEngine.Evaluate(pm, strength: 2, maxRiskPercent: 5m, useEma200Filter: false,
            enabledKillZones: [IctKillZoneType.NewYorkPm]);
        // With only the New York PM kill zone enabled, both the kill-zone step and MSS confirm,
        // and the long entry is 108.5.
        Assert.Equal((true, true, 108.5m), (r.Step2_KillZone.IsConfirmed, r.Step4_Mss.IsConfirmed, r.Signal?.SuggestedEntry));
    }

    /// <summary>
    /// A single required condition: the BOS indicator's Direction must equal Bullish.
    /// </summary>
    const string BosBullish = """{"indicator":"BOS","field":"Direction","operator":"==","value":"Bullish","required":true}""";

    /// <summary>
    /// The short form uses minRequired 0.
    /// </summary>
    static TradingSetupVersion Version(params string[] conditions) => Version(0, conditions);
    /// <summary>
    /// In the $$ raw string, {{…}} interpolates while single braces stay literal JSON; the
    /// conditions are joined with commas into the array.
    /// </summary>
    static TradingSetupVersion Version(int minRequired, params string[] conditions)
        => new() { EntryRulesJson = $$"""{"minRequired":{{minRequired}},"conditions":[{{string.Join(",", conditions)}}]}""" };

    [Fact]
    public void SetupEvaluator_RequiredAndUnknownConditions()
    {
        IndicatorRegistry.RegisterDefaults();
        // Runs the whole Up series at strength 2 under a setup named FVG.
        TradingSetupSignal? Eval(TradingSetupVersion v) => SetupEvaluator.Evaluate(Up, v, new TradingSetup { Name = "FVG" }, "X", "1h", 2);
        const string unknown = """{"indicator":"RSI","field":"Value","operator":">","value":50}""";

        // Up produces a bullish BOS, and the setup named FVG comes out as FvgRebalance.
        Assert.Equal(TradingSetupType.FvgRebalance, Eval(Version(BosBullish))!.SetupType);
        Assert.Null(Eval(Version(BosBullish.Replace("Bullish", "Bearish"))));  // a required condition fails
        Assert.Null(Eval(Version(BosBullish, unknown)));                         // an unknown block still counts as needed
        // With minRequired 1, the met BOS condition is enough and the unknown RSI condition no
        // longer blocks the signal.
        Assert.NotNull(Eval(Version(1, BosBullish, unknown)));
        // Rules with no conditions, and text that is not JSON, both give null rather than
        // throwing.
        Assert.Null(Eval(new TradingSetupVersion { EntryRulesJson = "{}" }));
        Assert.Null(Eval(new TradingSetupVersion { EntryRulesJson = "not json" }));
    }

    [Fact]
    public void SetupEvaluator_TargetsFollowTheCorrectedStop()
    {
        IndicatorRegistry.RegisterDefaults();
        var v = Version(BosBullish);
        v.ExitRulesJson = """{"stopLoss":{"ref":"BOS.Level","offset":-3}}""";
        // BOS level 109 + 3 = 112 is above the entry 107.5, so the stop becomes 107.5 × 0.98 = 105.35;
        // both targets are 2R from it: 107.5 + 2 × 2.15 = 111.8.
        var s = SetupEvaluator.Evaluate(Up, v, new TradingSetup { Name = "BOS + OB" }, "X", "1h", 2)!;
        // The second target is nullable but present, and it equals the first.
        Assert.Equal((105.35m, 111.8m, 111.8m), (s.SuggestedStopLoss, s.SuggestedTakeProfit1, s.SuggestedTakeProfit2!.Value));
    }

    [Fact]
    public async Task LiquidityScanner_DropsTheOpenCandleAndReportsErrors()
    {
        // AAA gets the Liquidity series and NONE an empty list; ERR is not in the map, which
        // produces the error "unknown ERR".
        var fetcher = new FixedFetcher(new() { ["AAA"] = Liquidity, ["NONE"] = [] });
        var logger = new ListLogger();
        // This is one second before the last candle's hour ends (Time is in Unix seconds and H is
        // one hour), so that candle is still open and the scanner drops it.
        var open = DateTimeOffset.FromUnixTimeSeconds(Liquidity[^1].Time + H - 1);

        // "aaa" repeats AAA in lower case and produces no row of its own, so symbols are merged
        // regardless of case.
        var rows = await new LiquidityReversalScanner(fetcher, logger, () => open)
            .ScanAsync(["AAA", "aaa", "NONE", "ERR"], KlineInterval.OneHour, JobTests.LiqSettings);

        // Without its still-open last candle AAA is one bar short of the signal.
        Assert.Equal(["AAA", "ERR", "NONE"], rows.Select(r => r.Symbol));
        // One bar short of a signal, AAA is at Alert with no signal price.
        Assert.Equal((LiquidityReversalState.Alert, "خرید", 1, null), (rows[0].State, rows[0].Direction, rows[0].Rank, rows[0].SignalPrice));
        // A failed symbol still gets a row, with the error text, rank 5 and a dash for direction.
        Assert.Equal(("unknown ERR", 5, "—"), (rows[1].Error, rows[1].Rank, rows[1].Direction));
        Assert.Equal("داده‌ای نیامد", rows[2].Note);
        // Only ERR logs a warning; an empty fetch for NONE reports through its Note and logs
        // nothing.
        Assert.Equal("[LIQ-SCANNER] ERR: unknown ERR", Assert.Single(logger.Warnings));

        // A token cancelled before the scan starts makes it throw OperationCanceledException; this
        // scanner is built from the fetcher alone.
        using var cts = new CancellationTokenSource();
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new LiquidityReversalScanner(fetcher).ScanAsync(["AAA"], KlineInterval.OneHour, JobTests.LiqSettings, ct: cts.Token));
    }

    /// <summary>
    /// Keeps only warnings; Info and Error are discarded.
    /// </summary>
    sealed class ListLogger : IAppLogger
    {
        public List<string> Warnings { get; } = [];
        public void Info(string message) { }
        /// <summary>
        /// The lock keeps concurrent Warning calls from corrupting the list.
        /// </summary>
        public void Warning(string message, string? operation = null) { lock (Warnings) Warnings.Add(message); }
        public void Error(string message, Exception? exception) { }
    }

    [Fact]
    public void LiquidityEngine_NeedsATrendAndHonoursKillZones()
    {
        // Mids that swing between 100 and 104 give a Range trend, so the run stops at NoTrend with
        // stage 0 Failed.
        var range = LiquidityReversalSetupEngine.Evaluate(new() { Candles = Mids(100, 104, 100, 104, 100, 104, 100) }, JobTests.LiqSettings);
        Assert.Equal((LiquidityReversalState.NoTrend, MarketTrend.Range, SetupStageStatus.Failed), (range.State, range.Trend, range.Stages[0].Status));

        // The signal closes at 14:00 UTC, 09:00 in New York: inside the New York window, outside Asia's.
        var inputs = new LiquidityReversalInputs { Candles = Liquidity };
        var ny = LiquidityReversalSetupEngine.Evaluate(inputs, JobTests.LiqSettings with { UseKillZone = true, KillZones = [IctKillZoneType.NewYork] });
        // Inside the New York window, stage 4 confirms and the state reaches Signal.
        Assert.Equal((LiquidityReversalState.Signal, SetupStageStatus.Confirmed), (ny.State, ny.Stages[4].Status));

        var asia = LiquidityReversalSetupEngine.Evaluate(inputs, JobTests.LiqSettings with { UseKillZone = true, KillZones = [IctKillZoneType.Asia] });
        // With only Asia allowed, stage 5 is Blocked, there is no signal price and the state falls
        // back to WaitingForLiquidity.
        Assert.Equal((LiquidityReversalState.WaitingForLiquidity, SetupStageStatus.Blocked, null), (asia.State, asia.Stages[5].Status, asia.SignalPrice));
    }

    /// <summary>
    /// Returns the prices of the levels of either kind, in the order the result lists them.
    /// </summary>
    static decimal[] Prices(LiquidityReversalResult r, LiquidityLevelKind high, LiquidityLevelKind low)
        => r.Levels.Where(l => l.Kind == high || l.Kind == low).Select(l => l.Price).ToArray();

    [Fact]
    public void LiquidityEngine_PreviousKillZoneOverTheSpringDstChange()
    {
        // Hourly from 2024-03-10 11:00 UTC, mids 100..124: now is 2024-03-11 12:00 UTC. London 02:00 ET does not
        // exist on 10 March; the last finished window is London on 11 March, 06:00–09:00 UTC: candles 19–21.
        var cs = Mids(100, 124).Select(c => c with { Time = c.Time + 1667 * H }).ToList();
        // This uses the default settings, not LiqSettings.
        var r = LiquidityReversalSetupEngine.Evaluate(new() { Candles = cs }, new LiquidityReversalSettings());
        Assert.Equal([122m, 118m], Prices(r, LiquidityLevelKind.PreviousKillZoneHigh, LiquidityLevelKind.PreviousKillZoneLow));
    }

    [Fact]
    public void LiquidityEngine_PreviousWeekWhenTheLastCandleEndsOnMondayMidnight()
    {
        // Daily candles Monday 1 to Sunday 14 January 2024, highs 101 + i and lows 99 + i; now is Monday 15 00:00,
        // so the previous week is 1–7 January.
        var days = Mids(100, 113).Select((c, i) => c with { Time = T0 + i * 86400 }).ToList();
        var r = LiquidityReversalSetupEngine.Evaluate(new() { Candles = days }, JobTests.LiqSettings with { UsePreviousWeek = true });
        Assert.Equal([107m, 99m], Prices(r, LiquidityLevelKind.PreviousWeekHigh, LiquidityLevelKind.PreviousWeekLow));
    }
}
