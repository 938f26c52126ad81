/*
 * Runs a candle list through a chain of trading gates and, if every enabled gate passes, builds a
 * trade signal with entry, stop and targets. The gates are an optional EMA200 filter, a trend read
 * (swing counting or ZigZag), a kill-zone time window, a swing level with order block and
 * liquidity sweep, a market structure shift, a fair value gap overlapping that shift, and price
 * re-entry into the gap. Evaluate calls each gate helper in turn and returns as soon as one fails,
 * carrying forward the results gathered so far. Phase flags can switch off later gates, and
 * BuildBypassFromPhase then fills in the remaining slots. The trade direction fixed at the trend
 * gate is passed to every later gate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// Sequential ICT Battle Plan strategy engine.
/// Evaluates ordered conditions (gates) against candle data.
/// The next condition is only evaluated when the previous one is confirmed.
/// </summary>
public static class IctStrategyEngine
{
    /// <summary>
    /// Number of most recent candles whose average body size EvaluateMss uses as its baseline; with
    /// fewer candles all of them are used, e.g. 60 candles gives an average over 60.
    /// </summary>
    public const int MssBodyBaselineBars = 100;

    #region EMA200 Filter (Step 0)

    /// <summary>
    /// Evaluates the EMA 200 trend filter.
    /// Returns IsConfirmed=true when:
    ///   - filter is disabled, OR
    ///   - price is above EMA200 (best for long signals), OR
    ///   - price is below EMA200 (best for short signals)
    /// Returns IsConfirmed=false when EMA200 cannot be calculated (insufficient data).
    /// </summary>
    internal static IctStepResult EvaluateEma200Filter(
        IReadOnlyList<CandleDto> candles,
        decimal currentPrice,
        bool isEnabled,
        out bool ema200IsBullish)
    {
        // Assigned before any return so the out value always exists, even when the filter is
        // disabled or the EMA cannot be computed; Evaluate reads it only after the filter is
        // enabled and confirmed.
        ema200IsBullish = true;

        // The disabled path reports confirmed with the same description text that
        // ConfirmedStepCount compares against, so a disabled filter never adds to the
        // confirmed-step count.
        if (!isEnabled)
            return new IctStepResult { IsConfirmed = true, Description = "غیرفعال" };

        // A null EMA is reported as insufficient data and the gate fails; Evaluate then stops
        // before the trend step.
        var ema200 = TechnicalIndicators.CalculateEma(candles, 200);
        if (!ema200.HasValue)
            return new IctStepResult
            {
                IsConfirmed = false,
                Description = $"داده ناکافی برای EMA{200} (حداقل {200} کندل لازم است، {candles.Count} موجود)"
            };

        // Strict comparison: a price exactly equal to the EMA counts as bearish, e.g. EMA 100.00
        // and price 100.00 gives false.
        ema200IsBullish = currentPrice > ema200.Value;
        string direction = ema200IsBullish ? "صعودی" : "نزولی";
        // Both directions confirm; this gate only fails on missing data, and the direction it
        // returns is checked against the trend later in Evaluate.
        return new IctStepResult
        {
            IsConfirmed = true,
            Description = $"EMA{200}: {ema200.Value:F2} | قیمت: {currentPrice:F2} | روند: {direction}"
        };
    }

    #endregion

    #region Result Types

    /// <summary>Results of every gate of one evaluation, plus the resulting signal if any.</summary>
    public class IctEvaluationResult
    {
        /// <summary>
        /// Defaults to confirmed with the disabled text, so a result returned before step 0 runs
        /// (for example with fewer than 15 candles) still passes step 0 in AllStepsConfirmed but
        /// adds nothing to ConfirmedStepCount.
        /// </summary>
        public IctStepResult Step0_Ema200 { get; set; } = new() { IsConfirmed = true, Description = "غیرفعال" };
        /// <summary>
        /// The remaining steps default to a new IctStepResult, which is unconfirmed with the
        /// pending description until a gate or BuildBypassFromPhase replaces it.
        /// </summary>
        public IctStepResult Step1_Trend { get; set; } = new();
        public IctStepResult Step2_KillZone { get; set; } = new();
        public IctStepResult Step3_SwingLevel { get; set; } = new();
        public IctStepResult Step4_Mss { get; set; } = new();
        public IctStepResult Step5_Gap { get; set; } = new();
        public IctStepResult Step6_Reentry { get; set; } = new();
        public IctStepResult Step7_Signal { get; set; } = new();
        /// <summary>
        /// Stays empty unless the kill-zone gate ran and matched a window, or the kill-zone bypass
        /// set it.
        /// </summary>
        public string ActiveKillZone { get; init; } = string.Empty;
        /// <summary>
        /// Wall-clock time at which the result object was created, not the time of the last candle.
        /// </summary>
        public DateTime EvaluatedAtUtc { get; init; } = DateTime.UtcNow;

        /// <summary>Direction used for the gates after the trend step.</summary>
        public SetupDirection? SignalDirection { get; set; }

        /// <summary>
        /// True only when all eight slots are confirmed. Because BuildBypassFromPhase marks
        /// disabled phases as confirmed, a run whose tail phases are all disabled can report true
        /// while Signal is still null.
        /// </summary>
        public bool AllStepsConfirmed =>
            Step0_Ema200.IsConfirmed &&
            Step1_Trend.IsConfirmed &&
            Step2_KillZone.IsConfirmed &&
            Step3_SwingLevel.IsConfirmed &&
            Step4_Mss.IsConfirmed &&
            Step5_Gap.IsConfirmed &&
            Step6_Reentry.IsConfirmed &&
            Step7_Signal.IsConfirmed;

        /// <summary>
        /// Counts confirmed slots from 0 to 8, with step 0 counted only when the filter actually
        /// ran. Example: filter disabled, trend and kill zone confirmed, swing level failed gives
        /// 2.
        /// </summary>
        public int ConfirmedStepCount =>
            (Step0_Ema200.IsConfirmed && Step0_Ema200.Description != "غیرفعال" ? 1 : 0) +
            (Step1_Trend.IsConfirmed ? 1 : 0) +
            (Step2_KillZone.IsConfirmed ? 1 : 0) +
            (Step3_SwingLevel.IsConfirmed ? 1 : 0) +
            (Step4_Mss.IsConfirmed ? 1 : 0) +
            (Step5_Gap.IsConfirmed ? 1 : 0) +
            (Step6_Reentry.IsConfirmed ? 1 : 0) +
            (Step7_Signal.IsConfirmed ? 1 : 0);

        /// <summary>
        /// Set only when BuildSignal produced a signal, either on the full path or in MSS-entry
        /// mode.
        /// </summary>
        public TradingSetupSignal? Signal { get; init; }

        /// <summary>
        /// Assigns a step result to its corresponding public Step* property by phase enum.
        /// </summary>
        public void SetPhase(IctPhase phase, IctStepResult result)
        {
            // Maps a phase to its slot; a phase with no case here, such as the EMA filter, leaves
            // the result unchanged.
            switch (phase)
            {
                case IctPhase.Step1_Trend: Step1_Trend = result; break;
                case IctPhase.Step2_KillZone: Step2_KillZone = result; break;
                case IctPhase.Step3_SwingLevel: Step3_SwingLevel = result; break;
                case IctPhase.Step4_Mss: Step4_Mss = result; break;
                // The FVG phase is stored in the Step5_Gap slot.
                case IctPhase.Step5_Fvg: Step5_Gap = result; break;
                case IctPhase.Step6_Reentry: Step6_Reentry = result; break;
                case IctPhase.Step7_Signal: Step7_Signal = result; break;
            }
        }
    }

    /// <summary>
    /// Outcome of one gate: whether it passed and a text shown to the user, plus optional data that
    /// only some gates fill.
    /// </summary>
    public class IctStepResult
    {
        public bool IsConfirmed { get; init; }
        /// <summary>
        /// New results start unconfirmed with this pending text, which is what untouched slots
        /// show.
        /// </summary>
        public string Description { get; init; } = "در انتظار بررسی";
        /// <summary>
        /// Filled only by the swing-level gate, with the most recent unmitigated order block in the
        /// trade direction when one exists.
        /// </summary>
        public OrderBlockDto? OrderBlock { get; init; }

        /// <summary>
        /// Serialized ZigZag trend snapshot. Set only on the trend step in ZigZag mode;
        /// empty otherwise.
        /// </summary>
        public string ZigZagSnapshotJson { get; init; } = string.Empty;
    }

    /// <summary>
    /// Represents the detection of a sweep above/below an equal-points level.
    /// Price must break through the level and close back on the other side to confirm the sweep.
    /// </summary>
    public class LiquiditySweepInfo
    {
        /// <summary>True if the sweep was above (BSL - Buy Side Liquidity, targets shorts),
        /// false if below (SSL - Sell Side Liquidity, targets longs).</summary>
        public bool IsBuySide { get; init; }
        /// <summary>The equal-points level that was swept.</summary>
        public decimal SweepLevel { get; init; }
        /// <summary>The extreme price that the sweep reached (high for BSL, low for SSL).</summary>
        public decimal SweepHighPrice { get; init; }
        /// <summary>Number of points near the level (≥2 indicates "equal points").</summary>
        public int EqualPointCount { get; init; }
        /// <summary>True when price breached the level and closed back on the other side.</summary>
        public bool IsConfirmed { get; init; }
    }

    #endregion

    #region Main Evaluation (setup analysis mode)

    /// <summary>
    /// Runs the gates in order. Stops at the first gate that is not confirmed,
    /// or at the first phase that is disabled in <paramref name="enabledPhases"/>
    /// (the remaining gates are then reported as skipped).
    /// </summary>
    public static IctEvaluationResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        int strength = 5,
        decimal tpMultiplier = 4.0m,
        decimal maxRiskPercent = 3.0m,
        bool useEma200Filter = true,
        IReadOnlyCollection<IctKillZoneType>? enabledKillZones = null,
        KillZoneWindows? killZoneWindows = null,
        bool skipKillZoneFilter = false,
        HtfStructureContext? htfContext = null,
        decimal mssMinBodyMultiplier = 1.5m,
        decimal fvgOverlapBufferPct = 0m,
        long maxMssAgeSeconds = 0,
        decimal minFvgWidthPercent = 0m,
        bool enterOnTouchCe = true,
        bool capTpAtPreviousSwing = true,
        decimal minAcceptableRR = 1.8m,
        decimal signalFreshnessMaxPct = 1.5m,
        decimal slBufferPercent = 0.5m,
        decimal tp1Multiplier = 2.0m,
        bool enableSaveProfit = false,
        IctPhaseFlags enabledPhases = IctPhaseFlags.All,
        decimal minTrendStrengthRatio = 0m,
        bool mssEntryMode = false,
        TrendDetectionMode trendMode = TrendDetectionMode.Counting,
        int zigZagStrength = 0,
        bool useStructureBreakMss = false,
        bool skipTrendFilter = false,
        bool manualDirectionIsLong = true,
        KlineInterval trendTimeframe = KlineInterval.OneHour)
    {
        // A null list throws; an empty or short list is handled by the count check below and
        // returns a result instead.
        ArgumentNullException.ThrowIfNull(candles);

        // When the trend filter is skipped the Trend flag is forced on so the trend slot is still
        // filled. The trimmed flags decide where the run stops, while the original enabledPhases
        // decide how BuildBypassFromPhase marks the slots it skips.
        IctPhaseFlags flags = IctPipeline.TrimSuffixAfterFirstGap(
            skipTrendFilter ? enabledPhases | IctPhaseFlags.Trend : enabledPhases);

        // With fewer than 15 candles nothing is evaluated; only the trend slot carries a message,
        // and step 0 keeps its disabled default.
        if (candles.Count < 15)
            return new IctEvaluationResult
            {
                Step1_Trend = new IctStepResult { Description = "داده ناکافی (حداقل ۱۵ کندل)" }
            };

        // The last candle is the bar under evaluation, and its close is the current price used by
        // the EMA, re-entry, freshness and MSS-entry checks.
        var candle = candles[candles.Count - 1];
        decimal currentPrice = candle.Close;

        // Candle time may be in milliseconds; KillZone check needs UTC seconds
        long timestampSeconds = candle.Time > 9999999999 ? candle.Time / 1000 : candle.Time;
        // Example: a value of 1,700,000,000,000 is above the threshold, so it is divided down to
        // 1,700,000,000 seconds before conversion; the result is used by the kill-zone gate.
        var lastCandleTimeUtc = DateTimeOffset.FromUnixTimeSeconds(timestampSeconds).UtcDateTime;

        // ════════════════════════════════════════════════════════════════════
        // STEP 0: EMA200 Trend Filter
        // ════════════════════════════════════════════════════════════════════
        bool ema200IsBullish;
        // Runs even when disabled, because it always assigns ema200IsBullish and provides the step
        // 0 result.
        IctStepResult step0 = EvaluateEma200Filter(candles, currentPrice, useEma200Filter, out ema200IsBullish);

        if (useEma200Filter && !step0.IsConfirmed)
            return new IctEvaluationResult { Step0_Ema200 = step0 };

        // ════════════════════════════════════════════════════════════════════
        // STEP 1: Market Structure / Trend
        // ════════════════════════════════════════════════════════════════════
        if (!IctPhaseFlagsExt.IsEnabled(flags, IctPhase.Step1_Trend) && !skipTrendFilter)
            return BuildBypassFromPhase(1, enabledPhases, step0);

        // Reaching this point means the trend phase is enabled or the trend filter is skipped; the
        // trend is computed in both cases so its text can be shown.
        IctStepResult step1;
        bool trendIsBullish;
        if (trendMode == TrendDetectionMode.ZigZag)
        {
            // Strength == 0 means "timeframe-derived default".
            int effectiveStrength = zigZagStrength > 0
                ? zigZagStrength
                : ZigZagTrendService.GetDefaultStrength(trendTimeframe);
            // Strength falls back to the timeframe default when zero. Only a direction of Up
            // counts as bullish; every other direction is treated as bearish, and confirmation
            // comes straight from the ZigZag result.
            ZigZagTrendResult zzResult = ZigZagTrendService.Evaluate(
                candles,
                trendTimeframe,
                effectiveStrength);
            trendIsBullish = zzResult.Direction == ZigZagTrend.Up;
            string snapshotJson;
            // A failed snapshot serialization is swallowed and leaves an empty snapshot; the trend
            // result is still built, and the signal later copies the snapshot only when it is
            // non-empty.
            try { snapshotJson = ZigZagSnapshotJson.Serialize(zzResult); }
            catch { snapshotJson = string.Empty; }
            step1 = new IctStepResult
            {
                IsConfirmed = zzResult.IsConfirmed,
                Description = $"[زیگزاگ {zzResult.Direction} N={zzResult.InpTf.Strength}] {zzResult.Reasoning}",
                ZigZagSnapshotJson = snapshotJson,
            };
        }
        else
        {
            // The counting detector's bearish flag is not needed here: an unconfirmed neutral
            // trend returns false for bullish and is rejected below.
            var (counting, bull, _) = EvaluateTrend(
                candles, strength, minTrendStrengthRatio);
            step1 = counting;
            trendIsBullish = bull;
        }

        bool isBullish;
        // With the trend filter skipped, the manual direction replaces both the computed trend and
        // the EMA direction, and neither the trend confirmation nor the EMA agreement check
        // applies.
        if (skipTrendFilter)
        {
            // Manual direction replaces the computed trend; the computed trend is kept in the description.
            isBullish = manualDirectionIsLong;
            step1 = new IctStepResult
            {
                IsConfirmed = true,
                Description = $"[فیلتر روند خاموش — جهت دستی: {(manualDirectionIsLong ? "خرید" : "فروش")}] (روندِ محاسبه\u200Cشده: {step1.Description})",
                ZigZagSnapshotJson = step1.ZigZagSnapshotJson
            };
        }
        else
        {
            if (!step1.IsConfirmed)
                return new IctEvaluationResult { Step0_Ema200 = step0, Step1_Trend = step1 };

            // With the EMA filter on, direction comes from price against EMA200, and the check
            // below requires the trend to agree; without it the trend alone decides.
            isBullish = useEma200Filter ? ema200IsBullish : trendIsBullish;

            // Example: the swing count says bullish but price is under EMA200, so the run stops
            // here with a disagreement message in the trend slot.
            if (useEma200Filter && trendIsBullish != ema200IsBullish)
                return new IctEvaluationResult
                {
                    Step0_Ema200 = step0,
                    Step1_Trend = new IctStepResult
                    {
                        IsConfirmed = false,
                        Description = $"روند ICT مخالف EMA200 ({(trendIsBullish ? "ICT صعودی" : "ICT نزولی")} vs {(ema200IsBullish ? "EMA200 صعودی" : "EMA200 نزولی")})"
                    }
                };
        }

        // This direction is recorded on every result returned from here on, including failures and
        // bypasses.
        SetupDirection signalDirection = isBullish ? SetupDirection.Long : SetupDirection.Short;

        // ════════════════════════════════════════════════════════════════════
        // STEP 2: Kill Zone (Time Window)
        // ════════════════════════════════════════════════════════════════════
        if (!IctPhaseFlagsExt.IsEnabled(flags, IctPhase.Step2_KillZone))
            return BuildBypassFromPhase(2, enabledPhases, step0, step1, direction: signalDirection);

        IctStepResult step2;
        string activeKillZone;
        // The bypass confirms the kill-zone gate with a fixed label. The same flag is passed to
        // EvaluateMss so the MSS time check is skipped as well.
        if (skipKillZoneFilter)
        {
            step2 = new IctStepResult { IsConfirmed = true, Description = "KZ bypass فعال — بدون محدودیت زمانی" };
            activeKillZone = "Bypass";
        }
        else
        {
            (step2, activeKillZone) = EvaluateKillZone(lastCandleTimeUtc, enabledKillZones, killZoneWindows);
        }

        if (!step2.IsConfirmed)
            return new IctEvaluationResult
            {
                Step0_Ema200 = step0,
                Step1_Trend = step1,
                Step2_KillZone = step2,
                SignalDirection = signalDirection
            };

        // ════════════════════════════════════════════════════════════════════
        // STEP 3: Swing Level
        // ════════════════════════════════════════════════════════════════════
        if (!IctPhaseFlagsExt.IsEnabled(flags, IctPhase.Step3_SwingLevel))
            return BuildBypassFromPhase(3, enabledPhases, step0, step1, step2, direction: signalDirection, activeKillZone: activeKillZone);

        // The order block found here is kept only inside step3; the sweep, if any, is passed on to
        // BuildSignal for its description.
        var (step3, _, sweep) = EvaluateSwingLevel(candles, strength, isBullish);
        if (!step3.IsConfirmed)
            return new IctEvaluationResult
            {
                Step0_Ema200 = step0,
                Step1_Trend = step1,
                Step2_KillZone = step2,
                Step3_SwingLevel = step3,
                ActiveKillZone = activeKillZone,
                SignalDirection = signalDirection
            };

        // ════════════════════════════════════════════════════════════════════
        // STEP 4: Market Structure Shift (MSS)
        // ════════════════════════════════════════════════════════════════════
        if (!IctPhaseFlagsExt.IsEnabled(flags, IctPhase.Step4_Mss))
            return BuildBypassFromPhase(4, enabledPhases, step0, step1, step2, step3, direction: signalDirection, activeKillZone: activeKillZone);

        // The swing strength used for the trend also serves as the swing strength for
        // structure-break MSS detection.
        var (step4, mss) = EvaluateMss(candles, isBullish, skipKillZoneFilter, mssMinBodyMultiplier,
            maxMssAgeSeconds, enabledKillZones, killZoneWindows, useStructureBreakMss, strength);
        // Both a confirmed step and an MSS value are required before the gap search can use the
        // MSS range.
        if (!step4.IsConfirmed || !mss.HasValue)
            return new IctEvaluationResult
            {
                Step0_Ema200 = step0,
                Step1_Trend = step1,
                Step2_KillZone = step2,
                Step3_SwingLevel = step3,
                Step4_Mss = step4,
                ActiveKillZone = activeKillZone,
                SignalDirection = signalDirection
            };

        MssDto mssValue = mss.Value;

        // ════════════════════════════════════════════════════════════════════
        // STEP 5: FVG inside MSS
        // ════════════════════════════════════════════════════════════════════
        if (!IctPhaseFlagsExt.IsEnabled(flags, IctPhase.Step5_Fvg))
        {
            // MSS-entry mode only applies when the FVG phase is disabled. The zero-width gap puts
            // the centre entry at the current price, while the stop still comes from the MSS
            // range.
            if (mssEntryMode)
            {
                // Entry on MSS confirmation: a zero-width gap at the current price stands in for the FVG.
                var entryGap = new GapDto
                {
                    StartTime = timestampSeconds,
                    TopPrice = currentPrice,
                    BottomPrice = currentPrice,
                    Type = isBullish ? GapType.Bullish : GapType.Bearish
                };
                // The signal may come back null with an unconfirmed step 7, e.g. when the stop is
                // on the wrong side or the risk is too large; the result is returned either way.
                var (mssSignalStep, mssSignal) = BuildSignal(candles, strength, isBullish, mssValue, entryGap,
                    currentPrice, activeKillZone, sweep, tpMultiplier, maxRiskPercent, htfContext,
                    capTpAtPreviousSwing, minAcceptableRR, slBufferPercent, tp1Multiplier, enableSaveProfit);
                var skippedStep = new IctStepResult
                {
                    IsConfirmed = true,
                    Description = "MSS-Entry — ورود روی تأیید MSS (FVG/Reentry رد شد)"
                };
                // Only steps 1 to 4 and the kill zone are copied into the metadata here, because
                // the gap and re-entry steps were not run.
                if (mssSignal != null)
                {
                    mssSignal.SetupMetadata["Step1_Confirmed"] = step1.IsConfirmed;
                    mssSignal.SetupMetadata["Step1_Description"] = step1.Description;
                    mssSignal.SetupMetadata["Step2_Confirmed"] = step2.IsConfirmed;
                    mssSignal.SetupMetadata["Step2_Description"] = step2.Description;
                    mssSignal.SetupMetadata["Step3_Confirmed"] = step3.IsConfirmed;
                    mssSignal.SetupMetadata["Step3_Description"] = step3.Description;
                    mssSignal.SetupMetadata["Step4_Confirmed"] = step4.IsConfirmed;
                    mssSignal.SetupMetadata["Step4_Description"] = step4.Description;
                    mssSignal.SetupMetadata["ActiveKillZone"] = activeKillZone;
                    if (!string.IsNullOrEmpty(step1.ZigZagSnapshotJson))
                        mssSignal.ZigZagSnapshotJson = step1.ZigZagSnapshotJson;
                }
                return new IctEvaluationResult
                {
                    Step0_Ema200 = step0,
                    Step1_Trend = step1,
                    Step2_KillZone = step2,
                    Step3_SwingLevel = step3,
                    Step4_Mss = step4,
                    Step5_Gap = skippedStep,
                    Step6_Reentry = skippedStep,
                    Step7_Signal = mssSignalStep,
                    ActiveKillZone = activeKillZone,
                    SignalDirection = signalDirection,
                    Signal = mssSignal
                };
            }
            // FVG phase disabled without MSS-entry mode: the run ends with the gap, re-entry and
            // signal slots filled as skipped.
            return BuildBypassFromPhase(5, enabledPhases, step0, step1, step2, step3, step4, direction: signalDirection, activeKillZone: activeKillZone);
        }

        // Searches fair value gaps against the range of the selected MSS, not against the whole
        // candle history.
        var (step5, gap) = EvaluateGapInsideMss(candles, mssValue, isBullish, fvgOverlapBufferPct, minFvgWidthPercent);
        if (!step5.IsConfirmed || !gap.HasValue)
            return new IctEvaluationResult
            {
                Step0_Ema200 = step0,
                Step1_Trend = step1,
                Step2_KillZone = step2,
                Step3_SwingLevel = step3,
                Step4_Mss = step4,
                Step5_Gap = step5,
                ActiveKillZone = activeKillZone,
                SignalDirection = signalDirection
            };

        GapDto gapValue = gap.Value;

        // ════════════════════════════════════════════════════════════════════
        // STEP 6: Re-entry into FVG
        // ════════════════════════════════════════════════════════════════════
        if (!IctPhaseFlagsExt.IsEnabled(flags, IctPhase.Step6_Reentry))
            return BuildBypassFromPhase(6, enabledPhases, step0, step1, step2, step3, step4, step5, direction: signalDirection, activeKillZone: activeKillZone);

        // Re-entry is judged against the current close; see EvaluateGapReentry for the two entry
        // modes.
        IctStepResult step6 = EvaluateGapReentry(candles, gapValue, isBullish, currentPrice, enterOnTouchCe);
        if (!step6.IsConfirmed)
            return new IctEvaluationResult
            {
                Step0_Ema200 = step0,
                Step1_Trend = step1,
                Step2_KillZone = step2,
                Step3_SwingLevel = step3,
                Step4_Mss = step4,
                Step5_Gap = step5,
                Step6_Reentry = step6,
                ActiveKillZone = activeKillZone,
                SignalDirection = signalDirection
            };

        // Signal freshness: reject when price has drifted too far from the FVG center.
        if (signalFreshnessMaxPct > 0m)
        {
            // Example: a gap of 98 to 102 has its centre at 100, so a price of 101.8 is 1.8% away;
            // that exceeds the default 1.5% and the result is marked stale. A stale result
            // replaces the confirmed re-entry in the Step6_Reentry slot. A zero centre or price
            // skips the check.
            decimal fvgCenter = (gapValue.BottomPrice + gapValue.TopPrice) / 2m;
            if (fvgCenter > 0m && currentPrice > 0m)
            {
                decimal distancePct = Math.Abs(currentPrice - fvgCenter) / fvgCenter * 100m;
                if (distancePct > signalFreshnessMaxPct)
                {
                    var staleStep = new IctStepResult
                    {
                        IsConfirmed = false,
                        Description = $"سیگنال منسوخ — قیمت ({currentPrice:N2}) بیش از {signalFreshnessMaxPct}% " +
                                      $"از FVG center ({fvgCenter:N2}) فاصله دارد (فاصله: {distancePct:F2}%)"
                    };
                    return new IctEvaluationResult
                    {
                        Step0_Ema200 = step0,
                        Step1_Trend = step1,
                        Step2_KillZone = step2,
                        Step3_SwingLevel = step3,
                        Step4_Mss = step4,
                        Step5_Gap = step5,
                        Step6_Reentry = staleStep,
                        ActiveKillZone = activeKillZone,
                        SignalDirection = signalDirection
                    };
                }
            }
        }

        // ════════════════════════════════════════════════════════════════════
        // STEP 7: Signal
        // ════════════════════════════════════════════════════════════════════
        if (!IctPhaseFlagsExt.IsEnabled(flags, IctPhase.Step7_Signal))
            return BuildBypassFromPhase(7, enabledPhases, step0, step1, step2, step3, step4, step5, step6, signalDirection, activeKillZone);

        // Uses the same sweep, HTF context and risk settings as MSS-entry mode, but with the real
        // gap, so the entry is the gap centre.
        var (step7, signal) = BuildSignal(candles, strength, isBullish, mssValue, gapValue, currentPrice,
            activeKillZone, sweep, tpMultiplier, maxRiskPercent, htfContext, capTpAtPreviousSwing,
            minAcceptableRR, slBufferPercent, tp1Multiplier, enableSaveProfit);

        // These keys are added to the dictionary BuildSignal created, so the signal records the
        // text of every step that led to it.
        if (signal != null)
        {
            signal.SetupMetadata["Step0_Confirmed"] = step0.IsConfirmed;
            signal.SetupMetadata["Step0_Description"] = step0.Description;
            signal.SetupMetadata["Step1_Confirmed"] = step1.IsConfirmed;
            signal.SetupMetadata["Step1_Description"] = step1.Description;
            signal.SetupMetadata["Step2_Confirmed"] = step2.IsConfirmed;
            signal.SetupMetadata["Step2_Description"] = step2.Description;
            signal.SetupMetadata["Step3_Confirmed"] = step3.IsConfirmed;
            signal.SetupMetadata["Step3_Description"] = step3.Description;
            signal.SetupMetadata["Step4_Confirmed"] = step4.IsConfirmed;
            signal.SetupMetadata["Step4_Description"] = step4.Description;
            signal.SetupMetadata["Step5_Confirmed"] = step5.IsConfirmed;
            signal.SetupMetadata["Step5_Description"] = step5.Description;
            signal.SetupMetadata["Step6_Confirmed"] = step6.IsConfirmed;
            signal.SetupMetadata["Step6_Description"] = step6.Description;
            signal.SetupMetadata["Step7_Confirmed"] = step7.IsConfirmed;
            signal.SetupMetadata["Step7_Description"] = step7.Description;
            signal.SetupMetadata["ActiveKillZone"] = activeKillZone;
            if (!string.IsNullOrEmpty(step1.ZigZagSnapshotJson))
                signal.ZigZagSnapshotJson = step1.ZigZagSnapshotJson;
        }

        // Full path: every slot has a real result, and Signal is null only if BuildSignal rejected
        // the setup.
        return new IctEvaluationResult
        {
            Step0_Ema200 = step0,
            Step1_Trend = step1,
            Step2_KillZone = step2,
            Step3_SwingLevel = step3,
            Step4_Mss = step4,
            Step5_Gap = step5,
            Step6_Reentry = step6,
            Step7_Signal = step7,
            ActiveKillZone = activeKillZone,
            SignalDirection = signalDirection,
            Signal = signal
        };
    }

    /// <summary>
    /// Builds a result for a pipeline whose phases from <paramref name="fromPhase"/> on are disabled.
    /// Gates that ran keep their results; the rest are marked confirmed when disabled in
    /// <paramref name="enabledPhases"/>, and not confirmed when enabled but cut off by a gap.
    /// </summary>
    private static IctEvaluationResult BuildBypassFromPhase(
        int fromPhase,
        IctPhaseFlags enabledPhases,
        IctStepResult step0,
        IctStepResult? step1 = null,
        IctStepResult? step2 = null,
        IctStepResult? step3 = null,
        IctStepResult? step4 = null,
        IctStepResult? step5 = null,
        IctStepResult? step6 = null,
        SetupDirection? direction = null,
        string activeKillZone = "")
    {
        // A skipped slot is confirmed when its phase is disabled in the caller's enabledPhases. It
        // is unconfirmed when the phase is enabled but the run stopped earlier. Example: Swing
        // Level disabled while MSS is enabled; the run stops at phase 3, step 3 shows confirmed
        // and step 4 shows unconfirmed.
        IctStepResult Skipped(IctPhase phase) => new()
        {
            IsConfirmed = !enabledPhases.IsEnabled(phase),
            Description = $"غیرفعال — رد شد (مرحله {fromPhase} و بعد در pipeline skip)"
        };
        // Step 7 is filled from Skipped whenever this is called, and Signal stays null, so a
        // bypass result never carries a signal.
        return new IctEvaluationResult
        {
            Step0_Ema200 = step0,
            Step1_Trend = step1 ?? Skipped(IctPhase.Step1_Trend),
            Step2_KillZone = step2 ?? Skipped(IctPhase.Step2_KillZone),
            Step3_SwingLevel = step3 ?? Skipped(IctPhase.Step3_SwingLevel),
            Step4_Mss = step4 ?? Skipped(IctPhase.Step4_Mss),
            Step5_Gap = step5 ?? Skipped(IctPhase.Step5_Fvg),
            Step6_Reentry = step6 ?? Skipped(IctPhase.Step6_Reentry),
            Step7_Signal = Skipped(IctPhase.Step7_Signal),
            ActiveKillZone = activeKillZone,
            SignalDirection = direction
        };
    }

    #endregion

    #region Step 1: Market Structure / Trend

    /// <summary>
    /// Trend detector based on counting HH/HL against LH/LL swing points.
    ///
    /// <paramref name="minTrendStrengthRatio"/> (default 0.0 = disabled):
    /// requires the stronger side to outnumber the weaker side by at least this ratio.
    /// Set to 1.5–2.0 to require a clearly directional trend.
    /// </summary>
    internal static (IctStepResult Step, bool IsBullish, bool IsBearish) EvaluateTrend(
        IReadOnlyList<CandleDto> candles, int strength, decimal minTrendStrengthRatio = 0m)
    {
        // Swing points use strength candles on each side; the same call is repeated in
        // EvaluateSwingLevel.
        var structure = TechnicalIndicators.DetectMarketStructure(candles, strength, 0m);
        // Fewer than four swing points cannot give a reliable count, so the gate fails with both
        // flags false.
        if (structure.Count < 4)
            return (new IctStepResult { Description = "ساختار بازار ناکافی (حداقل ۴ نقطه)" }, false, false);

        var stats = TechnicalIndicators.CalculateMarketStructureStatistics(structure);
        // Example: HH 3, HL 2, LH 1, LL 1 gives up 5 and down 2, so the trend is bullish.
        int upCount = stats.HigherHighCount + stats.HigherLowCount;
        int downCount = stats.LowerHighCount + stats.LowerLowCount;

        bool isBullish = upCount > downCount;
        bool isBearish = downCount > upCount;

        // Equal counts mean a neutral trend, which fails the gate.
        if (!isBullish && !isBearish)
        {
            return (new IctStepResult { Description = $"روند خنثی (صعودی: {upCount} | نزولی: {downCount})" }, false, false);
        }

        // Optional strength gate: require clear trend (ratio ≥ min).
        if (minTrendStrengthRatio > 0m)
        {
            // Example: up 5, down 2 gives a ratio of 2.5, which passes a minimum of 2.0 and fails
            // 3.0. With zero on the weaker side the ratio becomes decimal.MaxValue, so any minimum
            // passes.
            decimal stronger = Math.Max(upCount, downCount);
            decimal weaker = Math.Min(upCount, downCount);
            decimal ratio = (weaker > 0m) ? stronger / weaker : decimal.MaxValue;
            if (ratio < minTrendStrengthRatio)
            {
                return (new IctStepResult
                {
                    Description = $"روند ضعیف/رنج (نسبت " + $"{(weaker > 0m ? ratio : 0m):F2} < " + $"{minTrendStrengthRatio:F2} | صعودی: {upCount} | نزولی: {downCount})"
                }, false, false);
            }
        }

        string trendDesc = isBullish ? "صعودی" : "نزولی";
        return (new IctStepResult
        {
            IsConfirmed = true,
            Description = $"روند {trendDesc} (HH:{stats.HigherHighCount} HL:{stats.HigherLowCount} LH:{stats.LowerHighCount} LL:{stats.LowerLowCount})"
        }, isBullish, isBearish);
    }
    #endregion

    #region Step 2: Kill Zone

    /// <summary>
    /// Checks if the last candle's time falls within a defined ICT Kill Zone.
    /// Kill Zones are specific market sessions where liquidity is high and manipulation is common.
    /// Windows are defined in Eastern Time; NewYorkPm is only checked when explicitly enabled.
    /// </summary>
    internal static (IctStepResult Step, string ActiveKillZone) EvaluateKillZone(
        DateTime utcTime,
        IReadOnlyCollection<IctKillZoneType>? enabledKillZones = null,
        KillZoneWindows? windows = null)
    {
        // When no windows are given, the built-in default windows are used.
        windows ??= KillZoneWindows.Default;

        // Convert DateTime from UTC to Eastern Time (handles DST correctly)
        // KillZone windows are defined in ET (Eastern Time for ICT concepts)
        // Time ranges are defined in minutes since midnight (0-1439), so DST doesn't affect boundaries
        // Only the time representation shifts (e.g., 08:30 ET = 13:30 UTC during EST, 12:30 UTC during EDT)

        var easternZone = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
        // DST is handled by the time zone conversion, so the same ET window boundaries apply all
        // year.
        DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(utcTime, easternZone);

        // Seconds are dropped, e.g. 09:45:59 ET gives 585.
        int minutesNow = localTime.Hour * 60 + localTime.Minute;

        // Helper: is a given kill zone type within the caller's requested set?
        // null = all eligible, otherwise only evaluate listed kill zones.
        bool IsOn(IctKillZoneType kz) => enabledKillZones == null || enabledKillZones.Contains(kz);

        // Windows are tried in the order London, New York, New York PM, Asia, and the first match
        // wins if windows overlap. A null enabled list allows every zone except New York PM.
        if (IsOn(IctKillZoneType.London) && KillZoneWindows.InWindow(windows.LondonStartMinutes, windows.LondonEndMinutes, minutesNow))
            return (new IctStepResult { IsConfirmed = true, Description = $"لندن کیل زون ({KillZoneWindows.ToHmm(windows.LondonStartMinutes)}-{KillZoneWindows.ToHmm(windows.LondonEndMinutes)} ET) | {localTime:HH:mm} ET" }, "London");

        if (IsOn(IctKillZoneType.NewYork) && KillZoneWindows.InWindow(windows.NewYorkStartMinutes, windows.NewYorkEndMinutes, minutesNow))
            return (new IctStepResult { IsConfirmed = true, Description = $"نیویورک کیل زون ({KillZoneWindows.ToHmm(windows.NewYorkStartMinutes)}-{KillZoneWindows.ToHmm(windows.NewYorkEndMinutes)} ET) | {localTime:HH:mm} ET" }, "New York");

        if (enabledKillZones != null &&
            enabledKillZones.Contains(IctKillZoneType.NewYorkPm) &&
            KillZoneWindows.InWindow(windows.NewYorkPmStartMinutes, windows.NewYorkPmEndMinutes, minutesNow))
            return (new IctStepResult { IsConfirmed = true, Description = $"نیویورکِ عصر کیل زون ({KillZoneWindows.ToHmm(windows.NewYorkPmStartMinutes)}-{KillZoneWindows.ToHmm(windows.NewYorkPmEndMinutes)} ET) | {localTime:HH:mm} ET" }, "New York PM");

        if (IsOn(IctKillZoneType.Asia) && KillZoneWindows.InWindow(windows.AsiaStartMinutes, windows.AsiaEndMinutes, minutesNow))
            return (new IctStepResult { IsConfirmed = true, Description = $"آسیا کیل زون ({KillZoneWindows.ToHmm(windows.AsiaStartMinutes)}-{KillZoneWindows.ToHmm(windows.AsiaEndMinutes)} ET) | {localTime:HH:mm} ET" }, "Asia");

        // Advisory only: report next KZ window start time
        string next = NextKillZoneStart(minutesNow, enabledKillZones, windows);
        // Outside all windows the gate fails with an empty kill-zone name; the next-window label
        // is only there for display.
        return (new IctStepResult { Description = $"خارج از کیل زون | {localTime:HH:mm} ET | بعدی: {next}" }, string.Empty);
    }

    /// <summary>Label of the next enabled kill zone to start, for the UI subtitle.</summary>
    private static string NextKillZoneStart(int nowMinutes, IReadOnlyCollection<IctKillZoneType>? enabledKillZones, KillZoneWindows w)
    {
        // Each start is wrapped into 0 to 1439 with the double modulo, so out-of-range values
        // still sort correctly, e.g. -60 becomes 1380.
        var starts = new List<(int Mins, string Label)>();
        if (enabledKillZones == null || enabledKillZones.Contains(IctKillZoneType.London))
            starts.Add(((w.LondonStartMinutes % 1440 + 1440) % 1440, "لندن (" + KillZoneWindows.ToHmm(w.LondonStartMinutes) + " ET)"));
        if (enabledKillZones == null || enabledKillZones.Contains(IctKillZoneType.NewYork))
            starts.Add(((w.NewYorkStartMinutes % 1440 + 1440) % 1440, "نیویورک (" + KillZoneWindows.ToHmm(w.NewYorkStartMinutes) + " ET)"));
        if (enabledKillZones == null || enabledKillZones.Contains(IctKillZoneType.Asia))
            starts.Add(((w.AsiaStartMinutes % 1440 + 1440) % 1440, "آسیا (" + KillZoneWindows.ToHmm(w.AsiaStartMinutes) + " ET)"));
        // NewYorkPm is only listed when explicitly enabled.
        if (enabledKillZones != null && enabledKillZones.Contains(IctKillZoneType.NewYorkPm))
            starts.Add(((w.NewYorkPmStartMinutes % 1440 + 1440) % 1440, "نیویورکِ عصر (" + KillZoneWindows.ToHmm(w.NewYorkPmStartMinutes) + " ET)"));
        // With no zone enabled there is nothing to point at, so a dash is returned.
        if (starts.Count == 0)
            return "—";
        var best = (Mins: int.MaxValue, Label: "—");
        foreach (var (start, label) in starts)
        {
            // A start equal to the current minute counts as the next day. Example: now 600, starts
            // 420 and 780 give deltas 1260 and 180, so the second zone is chosen.
            int delta = start - nowMinutes;
            if (delta <= 0) delta += 1440;
            if (delta < best.Mins) best = (delta, label);
        }
        return best.Label;
    }

    #endregion

    #region Step 3: Swing Level (Support/Resistance)

    /// <summary>
    /// Finds the last swing low (long) or swing high (short), the most recent unmitigated
    /// order block in the same direction, and any liquidity sweep.
    /// </summary>
    internal static (IctStepResult Step, OrderBlockDto? OrderBlock, LiquiditySweepInfo? Sweep) EvaluateSwingLevel(
        IReadOnlyList<CandleDto> candles, int strength, bool isBullish)
    {
        // Structure is detected again with the same strength as the trend gate, so the swing
        // points match.
        var structure = TechnicalIndicators.DetectMarketStructure(candles, strength, 0m);

        MarketStructurePoint? lastSwing = null;
        // Scans from the end of the list and stops at the first match: a low for long setups, a
        // high for short setups.
        for (int i = structure.Count - 1; i >= 0; i--)
        {
            var point = structure[i];
            if (isBullish && point.Type == SwingType.Low)
            {
                lastSwing = point;
                break;
            }
            if (!isBullish && point.Type == SwingType.High)
            {
                lastSwing = point;
                break;
            }
        }

        // The gate fails only when no swing of the needed type exists; a missing order block or
        // sweep does not fail it.
        if (!lastSwing.HasValue)
            return (new IctStepResult { Description = "آخرین " + (isBullish ? "کف" : "سقف") + " یافت نشد" }, null, null);

        // Sweep detection is informational here and does not change whether this gate confirms.
        LiquiditySweepInfo? sweep = DetectLiquiditySweep(candles, structure, isBullish);

        // Order blocks are checked for mitigation using shadow touches.
        var orderBlocks = TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
            candles, strength, false, false, true, false, OrderBlockConsumptionType.ShadowTouch, 0m);
        OrderBlockDto? orderBlock = null;
        // From the end of the list, mitigated blocks are skipped and the first block in the trade
        // direction is taken; none found leaves it null.
        for (int i = orderBlocks.Count - 1; i >= 0; i--)
        {
            var ob = orderBlocks[i];
            if (ob.IsMitigated)
                continue;
            if (isBullish && ob.Type == OrderBlockType.Bullish)
            {
                orderBlock = ob;
                break;
            }
            if (!isBullish && ob.Type == OrderBlockType.Bearish)
            {
                orderBlock = ob;
                break;
            }
        }

        var swing = lastSwing.Value;
        string swingLabel = isBullish ? "کف" : "سقف";
        string obDesc = orderBlock.HasValue
            ? $" + OB @ {orderBlock.Value.BottomPrice:N2}-{orderBlock.Value.TopPrice:N2}"
            : " (بدون OB هم\u200Cجهت)";
        string sweepDesc = sweep == null
            ? " | بدون Sweep"
            : $" | Sweep: {(sweep.IsBuySide ? "BSL" : "SSL")} @ {sweep.SweepLevel:N2} ({sweep.EqualPointCount} نقطه برابر)";

        // Confirmation rests only on finding a swing; the order block and sweep are reported in
        // the text and returned to the caller.
        return (new IctStepResult
        {
            IsConfirmed = true,
            Description = $"آخرین {swingLabel}: {swing.Price:N2}{obDesc}{sweepDesc}",
            OrderBlock = orderBlock
        }, orderBlock, sweep);
    }

    /// <summary>
    /// Looks for equal highs (short) or equal lows (long) within 0.3% of each other that were
    /// breached in the last 10 candles while the last candle closed back on the other side.
    /// </summary>
    internal static LiquiditySweepInfo? DetectLiquiditySweep(
        IReadOnlyList<CandleDto> candles, List<MarketStructurePoint> structure, bool isBullish)
    {
        // At least two swing points and three candles are needed to form a cluster and test for a
        // breach.
        if (structure.Count < 2 || candles.Count < 3)
            return null;

        var lastCandle = candles[candles.Count - 1];
        // Points count as equal within 0.3% of the anchor, e.g. 100.00 and 100.25 differ by 0.25%
        // and match, while 100.40 differs by 0.4% and does not.
        const decimal equalTolerance = 0.003m;

        if (!isBullish)
        {
            // Highs are ordered with the newest candle index first, so newer clusters are tested
            // before older ones.
            var highs = structure
                .Where(s => s.Type == SwingType.High)
                .OrderByDescending(s => s.CandleIndex)
                .ToList();
            if (highs.Count < 2)
                return null;

            // Each cluster is anchored on highs[i] and gathers older highs within tolerance of
            // that anchor only, not of each other.
            for (int i = 0; i < highs.Count - 1; i++)
            {
                var cluster = new List<MarketStructurePoint> { highs[i] };
                for (int j = i + 1; j < highs.Count; j++)
                {
                    if (Math.Abs(highs[i].Price - highs[j].Price) / highs[i].Price <= equalTolerance)
                        cluster.Add(highs[j]);
                }
                if (cluster.Count < 2)
                    continue;

                // The level is the highest price in the cluster, so a breach must clear every
                // equal high.
                decimal level = cluster.Max(h => h.Price);
                bool breached = false;
                decimal extreme = 0m;
                // Only the last 10 candles (fewer if the list is shorter), including the last
                // candle, are searched; extreme tracks the highest breaching high.
                int lookback = Math.Min(10, candles.Count);
                for (int k = candles.Count - lookback; k < candles.Count; k++)
                {
                    if (candles[k].High > level)
                    {
                        breached = true;
                        if (candles[k].High > extreme)
                            extreme = candles[k].High;
                    }
                }
                // A sweep needs a breach plus a last close back below the level. The first cluster
                // that meets both, in newest-anchor order, is returned as confirmed.
                if (breached && lastCandle.Close < level)
                    return new LiquiditySweepInfo
                    {
                        IsBuySide = true,
                        SweepLevel = level,
                        SweepHighPrice = extreme,
                        EqualPointCount = cluster.Count,
                        IsConfirmed = true
                    };
            }
        }
        else
        {
            // Mirror of the short case: lows newest first, clustered within the same tolerance.
            var lows = structure
                .Where(s => s.Type == SwingType.Low)
                .OrderByDescending(s => s.CandleIndex)
                .ToList();
            if (lows.Count < 2)
                return null;

            for (int i = 0; i < lows.Count - 1; i++)
            {
                var cluster = new List<MarketStructurePoint> { lows[i] };
                for (int j = i + 1; j < lows.Count; j++)
                {
                    if (Math.Abs(lows[i].Price - lows[j].Price) / lows[i].Price <= equalTolerance)
                        cluster.Add(lows[j]);
                }
                if (cluster.Count < 2)
                    continue;

                // The level is the lowest low in the cluster; extreme starts at decimal.MaxValue
                // so the first breaching low replaces it.
                decimal level = cluster.Min(l => l.Price);
                bool breached = false;
                decimal extreme = decimal.MaxValue;
                int lookback = Math.Min(10, candles.Count);
                for (int k = candles.Count - lookback; k < candles.Count; k++)
                {
                    if (candles[k].Low < level)
                    {
                        breached = true;
                        if (candles[k].Low < extreme)
                            extreme = candles[k].Low;
                    }
                }
                // Confirmed only if some recent low went under the level and the last candle
                // closed back above it.
                if (breached && lastCandle.Close > level)
                    return new LiquiditySweepInfo
                    {
                        IsBuySide = false,
                        SweepLevel = level,
                        SweepHighPrice = extreme,
                        EqualPointCount = cluster.Count,
                        IsConfirmed = true
                    };
            }
        }

        // No cluster both breached and closed back, so there is no sweep.
        return null;
    }

    #endregion

    #region Step 4: Market Structure Shift

    /// <summary>
    /// Picks the most recent MSS in the trade direction whose body is large enough compared to
    /// the average body of the last <see cref="MssBodyBaselineBars"/> candles, that started inside
    /// a kill zone (unless skipped) and that is not older than <paramref name="maxMssAgeSeconds"/>.
    /// </summary>
    internal static (IctStepResult Step, MssDto? Mss) EvaluateMss(
        IReadOnlyList<CandleDto> candles,
        bool isBullish,
        bool skipKillZoneFilter = false,
        decimal minBodyMultiplier = 1.5m,
        long maxMssAgeSeconds = 0,
        IReadOnlyCollection<IctKillZoneType>? enabledKillZones = null,
        KillZoneWindows? killZoneWindows = null,
        bool useStructureBreakMss = false,
        int swingStrength = 2)
    {
        // Three candles are the minimum needed here; the interval is taken from the first two.
        if (candles.Count < 3)
            return (new IctStepResult { Description = "داده ناکافی برای MSS" }, null);

        // The bar interval is the time difference between the first two candles, in the list's own
        // time unit; zero or negative intervals are rejected before detection.
        long candleInterval = candles[1].Time - candles[0].Time;
        if (candleInterval <= 0)
            return (new IctStepResult { Description = "فاصله زمانی کندل\u200Cها نامعتبر" }, null);

        // Two detection modes: structure breaks of swings with the given strength, or the default
        // shift detector.
        List<MssDto> shifts = useStructureBreakMss
            ? TechnicalIndicators.DetectStructureBreakShifts(candles, candleInterval, swingStrength, 0m)
            : TechnicalIndicators.DetectMarketStructureShifts(candles, candleInterval, "#00C851", "#FF3547");
        if (shifts.Count == 0)
            return (new IctStepResult { Description = "هیچ MSS شناسایی نشد" }, null);

        // Example: with 150 candles the average body is taken over the last 100; with 40 candles
        // over all 40.
        int baselineBars = Math.Min(MssBodyBaselineBars, candles.Count);
        decimal averageBody = 0m;
        for (int i = candles.Count - baselineBars; i < candles.Count; i++)
            averageBody += Math.Abs(candles[i].Close - candles[i].Open);
        averageBody /= baselineBars;

        long lastTime = candles[candles.Count - 1].Time;
        // Normalized to seconds like the other timestamps so the age check compares like units.
        long lastTimeSeconds = lastTime > 9999999999 ? lastTime / 1000 : lastTime;

        MssDto? selected = null;
        int tooSmallCount = 0;
        int outsideKillZoneCount = 0;
        int expiredCount = 0;

        // Walks shifts from the end of the list and takes the first one that passes direction,
        // body, kill zone and age in that order. Each rejected shift is counted once, under the
        // first filter it fails.
        for (int i = shifts.Count - 1; i >= 0; i--)
        {
            var shift = shifts[i];
            if (isBullish && shift.Type != MssType.Bullish)
                continue;
            if (!isBullish && shift.Type != MssType.Bearish)
                continue;

            decimal body = Math.Abs(shift.ClosePrice - shift.OpenPrice);
            // Skipped when the average body or the multiplier is zero. Example: average 10 and
            // multiplier 1.5 require a body of at least 15, so a body of 14 is counted as too
            // small.
            if (averageBody > 0m && minBodyMultiplier > 0m && body < averageBody * minBodyMultiplier)
            {
                tooSmallCount++;
                continue;
            }

            long shiftSeconds = shift.StartTime > 9999999999 ? shift.StartTime / 1000 : shift.StartTime;

            if (!skipKillZoneFilter)
            {
                // The MSS start time is tested by reusing EvaluateKillZone, so the same windows
                // and New York PM rule apply to it.
                var shiftTimeUtc = DateTimeOffset.FromUnixTimeSeconds(shiftSeconds).UtcDateTime;
                // Each MSS is checked against the caller's enabledKillZones, as step 2 is.
                if (!EvaluateKillZone(shiftTimeUtc, enabledKillZones, killZoneWindows).Step.IsConfirmed)
                {
                    outsideKillZoneCount++;
                    continue;
                }
            }

            // Example: a limit of 3600, last candle at 10000 and shift at 6000 give an age of
            // 4000, so the shift is expired; a limit of 0 turns the check off.
            if (maxMssAgeSeconds > 0 && lastTimeSeconds - shiftSeconds > maxMssAgeSeconds)
            {
                expiredCount++;
                continue;
            }

            selected = shift;
            break;
        }

        // Shifts in the wrong direction are not counted; the text lists only nonzero rejection
        // counts.
        if (!selected.HasValue)
        {
            var reasons = new List<string>();
            if (tooSmallCount > 0)
                reasons.Add($"{tooSmallCount} کوچک");
            if (outsideKillZoneCount > 0)
                reasons.Add($"{outsideKillZoneCount} خارج کیل زون");
            if (expiredCount > 0)
                reasons.Add($"{expiredCount} منقضی");
            string rejected = reasons.Count > 0 ? " (رد شده: " + string.Join("، ", reasons) + ")" : "";
            return (new IctStepResult { Description = "MSS هم\u200Cجهت معتبر یافت نشد" + rejected }, null);
        }

        var mss = selected.Value;
        // The description shows the MSS start time in UTC, not ET.
        long mssSeconds = mss.StartTime > 9999999999 ? mss.StartTime / 1000 : mss.StartTime;
        var mssTimeUtc = DateTimeOffset.FromUnixTimeSeconds(mssSeconds).UtcDateTime;
        string direction = isBullish ? "صعودی" : "نزولی";
        return (new IctStepResult
        {
            IsConfirmed = true,
            Description = $"MSS {direction} @ {mss.LowPrice:N2}-{mss.HighPrice:N2} | {mssTimeUtc:HH:mm} UTC"
        }, selected);
    }

    #endregion

    #region Step 5: FVG inside MSS

    /// <summary>
    /// Picks the most recent unmitigated FVG in the trade direction that overlaps the MSS range
    /// (optionally widened by <paramref name="overlapBufferPct"/>) and is wide enough.
    /// </summary>
    internal static (IctStepResult Step, GapDto? Gap) EvaluateGapInsideMss(
        IReadOnlyList<CandleDto> candles,
        MssDto mss,
        bool isBullish,
        decimal overlapBufferPct = 0m,
        decimal minFvgWidthPercent = 0m)
    {
        // Every detected gap is returned with its mitigation status; filtering happens in the loop
        // below.
        var gaps = TechnicalIndicators.FindFairValueGapsWithMitigationStatus(candles, true);
        if (gaps.Count == 0)
            return (new IctStepResult { Description = "هیچ گپ (FVG) شناسایی نشد" }, null);

        // The buffer value is used as a fraction of the MSS range. Example: MSS 100 to 110 with
        // 0.1 gives a buffer of 1 and a zone of 99 to 111.
        decimal buffer = (mss.HighPrice - mss.LowPrice) * overlapBufferPct;
        decimal zoneLow = mss.LowPrice - buffer;
        decimal zoneHigh = mss.HighPrice + buffer;
        decimal lastClose = candles[candles.Count - 1].Close;
        // The minimum width is a percent of the last close, e.g. 0.2 with a close of 50000
        // requires a width of 100.
        decimal minWidth = minFvgWidthPercent > 0m ? lastClose * minFvgWidthPercent / 100m : 0m;

        GapDto? selected = null;
        int mitigatedCount = 0;
        int wrongDirectionCount = 0;
        int tooNarrowCount = 0;
        int outsideMssCount = 0;
        decimal closestDistance = decimal.MaxValue;

        // Each gap is counted under the first test it fails: mitigated, wrong direction, too
        // narrow, then outside the zone.
        foreach (var gap in gaps)
        {
            if (gap.IsMitigated)
            {
                mitigatedCount++;
            }
            else if (isBullish && gap.Type != GapType.Bullish)
            {
                wrongDirectionCount++;
            }
            else if (!isBullish && gap.Type != GapType.Bearish)
            {
                wrongDirectionCount++;
            }
            else if (minWidth > 0m && gap.GetSize() < minWidth)
            {
                tooNarrowCount++;
            }
            else if (!(gap.BottomPrice <= zoneHigh && gap.TopPrice >= zoneLow))
            {
                // The overlap test includes its edges, so a gap touching the zone boundary counts
                // as inside. For gaps outside, the smallest distance to the zone is kept for the
                // message.
                outsideMssCount++;
                decimal distance;
                if (gap.TopPrice < zoneLow)
                    distance = zoneLow - gap.TopPrice;
                else if (gap.BottomPrice > zoneHigh)
                    distance = gap.BottomPrice - zoneHigh;
                else
                    distance = 0m;
                if (distance < closestDistance)
                    closestDistance = distance;
            }
            else
            {
                // Among gaps that qualify, the one with the latest start time wins; on a tie the
                // one seen first is kept.
                if (selected.HasValue && gap.StartTime <= selected.Value.StartTime)
                    continue;
                selected = gap;
            }
        }

        if (!selected.HasValue)
        {
            // Counts every unmitigated gap regardless of direction, as context for the failure
            // text.
            int freshCount = gaps.Count(g => !g.IsMitigated);
            var reasons = new List<string>();
            if (freshCount > 0)
                reasons.Add($"تازه: {freshCount}");
            if (mitigatedCount > 0)
                reasons.Add($"mitigated: {mitigatedCount}");
            if (wrongDirectionCount > 0)
                reasons.Add($"جهت اشتباه: {wrongDirectionCount}");
            if (tooNarrowCount > 0)
                reasons.Add($"باریک: {tooNarrowCount}");
            if (outsideMssCount > 0)
            {
                reasons.Add($"خارج MSS: {outsideMssCount}");
                if (closestDistance != decimal.MaxValue && closestDistance > 0m)
                    reasons.Add($"نزدیک\u200Cترین فاصله: {closestDistance:N2}");
            }
            string details = reasons.Count > 0 ? " (" + string.Join("، ", reasons) + ")" : "";
            // MSS bounds are printed without decimals in this failure text.
            return (new IctStepResult
            {
                Description = $"گپ هم\u200Cجهت داخل MSS یافت نشد{details} | MSS [{mss.LowPrice:N0}-{mss.HighPrice:N0}]"
            }, null);
        }

        var fvg = selected.Value;
        return (new IctStepResult
        {
            IsConfirmed = true,
            Description = $"FVG {fvg.Type} @ {fvg.BottomPrice:N2}-{fvg.TopPrice:N2} (اندازه: {fvg.GetSize():N2})"
        }, selected);
    }

    #endregion

    #region Step 6: Re-entry

    /// <summary>
    /// With <paramref name="enterOnTouchCe"/> the step confirms while price is inside the FVG.
    /// Otherwise (legacy) it confirms once price has touched the FVG and left it in the trade direction.
    /// </summary>
    internal static IctStepResult EvaluateGapReentry(
        IReadOnlyList<CandleDto> candles,
        GapDto gap,
        bool isBullish,
        decimal currentPrice,
        bool enterOnTouchCe = true)
    {
        // Both edges count as inside.
        bool isInside = currentPrice >= gap.BottomPrice && currentPrice <= gap.TopPrice;
        // Passed means beyond the far edge in the trade direction: above the top for long, below
        // the bottom for short.
        bool hasPassed = isBullish ? currentPrice > gap.TopPrice : currentPrice < gap.BottomPrice;

        bool wasTouched = false;
        // Walks back from the last candle, which is included in the search.
        for (int i = candles.Count - 1; i > 0; i--)
        {
            var candle = candles[i];
            // The touch search walks back only to the candle after the gap's third candle. The
            // middle and third candles form the gap and always reach it, so they never count.
            if (candles[i - 1].Time <= gap.StartTime)
                break;
            // A touch is any overlap between the candle's low-high range and the gap.
            if (candle.Low <= gap.TopPrice && candle.High >= gap.BottomPrice)
            {
                wasTouched = true;
                break;
            }
        }

        string direction = isBullish ? "صعودی" : "نزولی";

        // In this mode only the current price inside the gap matters; the past-touch flag only
        // changes the wording of the failure.
        if (enterOnTouchCe)
        {
            if (isInside)
                return new IctStepResult
                {
                    IsConfirmed = true,
                    Description = $"قیمت در FVG {direction} | {currentPrice:N2} (ورود در CE)"
                };

            string reason = hasPassed
                ? "قیمت از FVG رد شده — فرصت ورود از دست رفت"
                : wasTouched
                    ? "قیمت در گذشته وارد FVG شد ولی الان بیرون است"
                    : $"منتظر ورود قیمت به FVG ({gap.BottomPrice:N2}-{gap.TopPrice:N2})";
            return new IctStepResult { Description = $"{reason} | فعلی: {currentPrice:N2}" };
        }

        // Legacy mode confirms only after price has left the gap in the trade direction and some
        // candle since the gap touched it.
        if (hasPassed && wasTouched)
            return new IctStepResult
            {
                IsConfirmed = true,
                Description = $"[LEGACY] قیمت از FVG {direction} خارج شد | {currentPrice:N2}"
            };

        // Inside the gap in legacy mode is still a wait, because this mode needs the exit.
        if (isInside)
            return new IctStepResult { Description = $"[LEGACY] قیمت داخل FVG | {currentPrice:N2} (منتظر خروج)" };

        return new IctStepResult
        {
            Description = $"[LEGACY] منتظر ورود/خروج ({gap.BottomPrice:N2}-{gap.TopPrice:N2}) | فعلی: {currentPrice:N2}"
        };
    }

    #endregion

    #region Step 7: Signal

    /// <summary>
    /// Builds the trade signal: entry at the FVG center (CE), stop beyond the MSS,
    /// TP1 at a risk multiple and, with SaveProfit, a TP2 at an opposing FVG or risk multiple,
    /// optionally capped just before the previous swing.
    /// </summary>
    internal static (IctStepResult Step, TradingSetupSignal? Signal) BuildSignal(
        IReadOnlyList<CandleDto> candles,
        int strength,
        bool isBullish,
        MssDto mss,
        GapDto gap,
        decimal currentPrice,
        string killZoneName,
        LiquiditySweepInfo? sweep = null,
        decimal tpMultiplier = 4.0m,
        decimal maxRiskPercent = 0m,
        HtfStructureContext? htfContext = null,
        bool capTpAtPreviousSwing = true,
        decimal minAcceptableRR = 1.8m,
        decimal slBufferPercent = 0.5m,
        decimal tp1Multiplier = 2.0m,
        bool enableSaveProfit = false)
    {
        // Example: a gap of 100 to 104 gives an entry at its centre, 102.
        decimal entry = (gap.BottomPrice + gap.TopPrice) / 2m;
        // The buffer percent is capped at 2. Example: 0.5% of 102 is 0.51, so a long stop sits
        // 0.51 below the MSS low.
        decimal slBuffer = slBufferPercent > 0m ? Math.Min(slBufferPercent, 2.0m) : 0m;
        decimal slBufferAmount = entry * slBuffer / 100m;
        decimal stopLoss = isBullish ? mss.LowPrice - slBufferAmount : mss.HighPrice + slBufferAmount;
        string slSource = slBuffer > 0m ? $"MSS ± {slBuffer:F2}%" : "MSS";

        // A long stop above entry or a short stop below it cannot give a valid trade, so no signal
        // is built.
        if (isBullish && stopLoss > entry)
            return (new IctStepResult { IsConfirmed = false, Description = "SL نامعتبر — بالاتر از ورود" }, null);
        if (!isBullish && stopLoss < entry)
            return (new IctStepResult { IsConfirmed = false, Description = "SL نامعتبر — پایین\u200Cتر از ورود" }, null);

        decimal risk = Math.Abs(entry - stopLoss);
        // Zero risk would make the risk multiples and ratios meaningless, so the setup is
        // rejected.
        if (risk <= 0m)
            return (new IctStepResult { Description = "ریسک صفر — فاصله ورود تا SL قابل محاسبه نیست" }, null);

        // Example: entry 102 with a stop at 98.49 gives risk 3.51, about 3.44% of entry, which
        // fails a 3% limit; a limit of 0 turns the check off.
        if (maxRiskPercent > 0m && entry > 0m)
        {
            decimal riskPercent = risk / entry * 100m;
            if (riskPercent > maxRiskPercent)
                return (new IctStepResult
                {
                    Description = $"ریسک بیش از حد مجاز ({riskPercent:F1}% > {maxRiskPercent}%) — فاصله SL تا ورود زیاد است"
                }, null);
        }

        // Premium/Discount: buy only in Discount, sell only in Premium.
        var premiumDiscount = TechnicalIndicators.CalculatePremiumDiscount(candles, strength, 0m);
        // Without premium/discount data the zone stays unknown and no zone check is made.
        string zone = "نامشخص";
        if (premiumDiscount != null)
        {
            zone = entry > premiumDiscount.Equilibrium ? "Premium" : "Discount";
            // An entry exactly at equilibrium passes in either direction, since both comparisons
            // are strict.
            if ((isBullish && entry > premiumDiscount.Equilibrium) || (!isBullish && entry < premiumDiscount.Equilibrium))
                return (new IctStepResult
                {
                    Description = $"ورود در زون نامناسب ({zone}) — {(isBullish ? "خرید فقط در Discount" : "فروش فقط در Premium")} | EQ: {premiumDiscount.Equilibrium:N2}"
                }, null);
        }

        // A non-positive multiplier falls back to 2. Example: entry 102 with risk 2 gives TP1 106
        // long or 98 short.
        decimal tp1Mult = tp1Multiplier > 0m ? tp1Multiplier : 2.0m;
        decimal tp1 = isBullish ? entry + risk * tp1Mult : entry - risk * tp1Mult;

        decimal? tp2 = null;
        bool tp2FromFvg = false;
        string tp2CapSource = "none";

        // TP2 and the minimum R:R check exist only with SaveProfit; otherwise TP2 stays null.
        if (enableSaveProfit)
        {
            decimal tp2Mult = tpMultiplier > 0m ? tpMultiplier : 4.0m;
            decimal defaultTp2 = isBullish ? entry + risk * tp2Mult : entry - risk * tp2Mult;

            // First opposing unmitigated FVG beyond entry, if within 5R.
            decimal? fvgTarget = null;
            // Gaps are read in list order, and the loop stops at the first opposing gap beyond
            // entry. Its edge becomes the target only if it is within 5R, e.g. 10 when risk is 2;
            // otherwise the default multiple is used.
            foreach (var opposing in TechnicalIndicators.FindFairValueGapsWithMitigationStatus(candles, true))
            {
                if (opposing.IsMitigated)
                    continue;
                if (isBullish && opposing.Type == GapType.Bearish && opposing.BottomPrice > entry)
                {
                    if (Math.Abs(opposing.BottomPrice - entry) <= risk * 5m)
                        fvgTarget = opposing.BottomPrice;
                    break;
                }
                if (!isBullish && opposing.Type == GapType.Bullish && opposing.TopPrice < entry)
                {
                    if (Math.Abs(opposing.TopPrice - entry) <= risk * 5m)
                        fvgTarget = opposing.TopPrice;
                    break;
                }
            }

            tp2FromFvg = fvgTarget.HasValue;
            decimal tp2Price = fvgTarget ?? defaultTp2;

            // The cap can only pull TP2 closer to entry, never push it further out.
            if (capTpAtPreviousSwing)
            {
                decimal? swingCap = null;
                if (htfContext != null && htfContext.IsValid)
                {
                    // For long setups the highest HTF swing high above entry is chosen, and for
                    // short setups the lowest swing low below entry.
                    foreach (var point in htfContext.SwingPoints)
                    {
                        if (isBullish)
                        {
                            if (point.Type == SwingType.High && point.Price > entry &&
                                (!swingCap.HasValue || point.Price > swingCap.Value))
                                swingCap = point.Price;
                        }
                        else if (point.Type == SwingType.Low && point.Price < entry &&
                                 (!swingCap.HasValue || point.Price < swingCap.Value))
                        {
                            swingCap = point.Price;
                        }
                    }
                    if (swingCap.HasValue)
                        tp2CapSource = $"HTF-HighestSwing ({htfContext.Timeframe})";
                }

                // Without a usable HTF swing, pivots on the candles passed in are tried instead.
                if (!swingCap.HasValue)
                {
                    swingCap = FindPreviousSwing(candles, entry, isBullish, strength);
                    if (swingCap.HasValue)
                        tp2CapSource = "LTF-HighestSwing";
                }

                if (swingCap.HasValue)
                {
                    decimal swingDistance = Math.Abs(swingCap.Value - entry);
                    // A swing less than 1R away is ignored as a cap; the note is kept for the R:R
                    // failure text.
                    if (swingDistance < risk * 1.0m)
                    {
                        tp2CapSource = $"{tp2CapSource} (too close, {swingDistance / risk:F2}R < 1R — skipped)";
                    }
                    else
                    {
                        // Example: entry 102 and swing 112 give distance 10 and margin 0.5, so the
                        // capped TP2 is 111.5, used only if it is closer than the current TP2.
                        decimal margin = swingDistance * 0.05m;
                        if (margin <= 0m)
                            margin = entry * 0.0005m;
                        decimal cappedTp2 = isBullish ? swingCap.Value - margin : swingCap.Value + margin;
                        if (isBullish ? cappedTp2 < tp2Price : cappedTp2 > tp2Price)
                        {
                            tp2Price = cappedTp2;
                            tp2FromFvg = false;
                        }
                        else
                        {
                            tp2CapSource += " (not tighter)";
                        }
                    }
                }
            }

            // TP2 must lie beyond TP1 in the trade direction; otherwise the signal is rejected.
            if (!(isBullish ? tp2Price > tp1 : tp2Price < tp1))
                return (new IctStepResult
                {
                    IsConfirmed = false,
                    Description = $"TP2 ({tp2Price:N2}) ≤ TP1 ({tp1:N2}) — SaveProfit بی\u200Cاثر — سیگنال رد شد"
                }, null);

            tp2 = tp2Price;
            // Example: entry 102, risk 2, TP2 105 gives 1.5R, which fails the default 1.8 minimum.
            decimal tp2RiskReward = risk > 0m ? Math.Abs(tp2Price - entry) / risk : 0m;
            if (minAcceptableRR > 0m && tp2RiskReward < minAcceptableRR)
                return (new IctStepResult
                {
                    IsConfirmed = false,
                    Description = $"R:R ناکافی: {tp2RiskReward:F2} < {minAcceptableRR:F2} (پس از cap روی {tp2CapSource})"
                }, null);
        }

        // The reported R:R is TP1's, which works out to the TP1 multiplier, e.g. 2.0.
        decimal riskReward = risk > 0m ? Math.Abs(tp1 - entry) / risk : 0m;
        SetupDirection direction = isBullish ? SetupDirection.Long : SetupDirection.Short;
        string directionLabel = isBullish ? "خرید" : "فروش";

        // Built only once every check above has passed, so each of the seven confirmations is
        // marked confirmed.
        var confirmations = new List<SetupConfirmation>
        {
            new SetupConfirmation { Name = "روند", IsConfirmed = true, Description = isBullish ? "صعودی" : "نزولی" },
            new SetupConfirmation { Name = "کیل زون", IsConfirmed = true, Description = killZoneName },
            new SetupConfirmation { Name = "سقف/کف", IsConfirmed = true, Description = "شناسایی شده" },
            new SetupConfirmation { Name = "MSS", IsConfirmed = true, Description = $"{mss.LowPrice:N2}-{mss.HighPrice:N2}" },
            new SetupConfirmation { Name = "FVG", IsConfirmed = true, Description = $"{gap.BottomPrice:N2}-{gap.TopPrice:N2}" },
            new SetupConfirmation { Name = "ورود مجدد", IsConfirmed = true, Description = $"CE @ {entry:N2} (وسط گپ)" },
            new SetupConfirmation { Name = "سیگنال", IsConfirmed = true, Description = $"{directionLabel} | R:R {riskReward:F1}" }
        };

        int mssCandleIndex = 0;
        // Finds the first candle at or after the MSS start, comparing raw time values; if none is
        // found the index stays 0.
        for (int i = 0; i < candles.Count; i++)
        {
            if (candles[i].Time >= mss.StartTime)
            {
                mssCandleIndex = i;
                break;
            }
        }

        // The formation search accepts prices within half the gap width beyond either edge.
        decimal tolerance = (gap.TopPrice - gap.BottomPrice) * 0.5m;
        var (entryCandleIndex, entryCandlePrice) = TradingSetupDetector.FindFormationCandle(
            candles, mssCandleIndex, gap.BottomPrice, gap.TopPrice, tolerance);
        // If the formation candle is the last candle and its close is outside the widened gap, the
        // gap start time is used instead of that candle's time.
        long entryCandleTimestamp =
            entryCandleIndex == candles.Count - 1 &&
            !(candles[entryCandleIndex].Close >= gap.BottomPrice - tolerance &&
              candles[entryCandleIndex].Close <= gap.TopPrice + tolerance)
                ? gap.StartTime
                : candles[entryCandleIndex].Time;
        var (lastCandleTimestamp, candleIntervalSeconds) = TradingSetupDetector.GetCandleTimingInfo(candles);

        string sweepDesc = sweep?.IsConfirmed == true ? " | Sweep: " + (sweep.IsBuySide ? "BSL" : "SSL") : "";

        // Strength is fixed at 5, and CurrentPrice comes from the formation candle rather than the
        // evaluated close.
        var signal = new TradingSetupSignal
        {
            SetupType = TradingSetupType.IctStrategy,
            Direction = direction,
            Strength = 5,
            CurrentPrice = entryCandlePrice,
            SuggestedEntry = entry,
            SuggestedStopLoss = stopLoss,
            SuggestedTakeProfit1 = tp1,
            SuggestedTakeProfit2 = tp2,
            RiskRewardRatio = riskReward,
            DetectedAtUtc = DateTime.UtcNow,
            EntryCandleIndex = entryCandleIndex,
            EntryCandleTimestamp = entryCandleTimestamp,
            LastCandleTimestamp = lastCandleTimestamp,
            CandleIntervalSeconds = candleIntervalSeconds,
            SetupMetadata = new Dictionary<string, object>
            {
                ["FvgBottom"] = gap.BottomPrice,
                ["FvgTop"] = gap.TopPrice,
                ["MssLow"] = mss.LowPrice,
                ["MssHigh"] = mss.HighPrice,
                ["CePrice"] = entry,
                ["Tp2Source"] = enableSaveProfit && tp2.HasValue ? (tp2FromFvg ? "Extended" : "Main") : "None",
                ["SweepDesc"] = sweepDesc,
                ["SlSource"] = slSource,
                ["HtfTimeframe"] = htfContext?.Timeframe.ToString() ?? "single-tf",
                ["HtfValid"] = htfContext?.IsValid ?? false,
                ["HtfCandleCount"] = htfContext?.CandleCount ?? 0
            },
            ConfirmationCount = 7,
            MaxConfirmations = 7,
            Confirmations = confirmations,
            Summary = $"ICT Setup: {directionLabel} | KZ: {killZoneName} | CE: {entry:N2} | R:R {riskReward:F1}{sweepDesc}",
            EntryZoneDescription = $"CE @ {entry:N2} (FVG {gap.BottomPrice:N2}-{gap.TopPrice:N2}) | MSS @ {mss.LowPrice:N2}-{mss.HighPrice:N2}"
        };

        string tp2Label = tp2.HasValue ? $"{tp2.Value:N2}" : "—";
        return (new IctStepResult
        {
            IsConfirmed = true,
            Description = $"سیگنال {directionLabel} | CE: {entry:N2} | SL: {stopLoss:N2} | TP1: {tp1:N2} | TP2: {tp2Label} | R:R {riskReward:F1} | SL-Src: {slSource}"
        }, signal);
    }

    /// <summary>
    /// Returns the most extreme pivot high above (long) or pivot low below (short)
    /// <paramref name="refPrice"/>, using <paramref name="strength"/> candles on each side.
    /// </summary>
    internal static decimal? FindPreviousSwing(IReadOnlyList<CandleDto> candles, decimal refPrice, bool isBullish, int strength)
    {
        // A pivot needs strength candles on both sides, so fewer than 2×strength+1 candles cannot
        // contain one.
        int count = candles.Count;
        if (count < 2 * strength + 1)
            return null;

        decimal? best = null;
        // The index range keeps every compared neighbour inside the list. Neighbours equal to the
        // candle disqualify it, so pivots are strict.
        for (int i = count - strength - 1; i >= strength; i--)
        {
            var candle = candles[i];
            bool isPivot = true;
            if (isBullish)
            {
                for (int k = 1; k <= strength; k++)
                {
                    if (candle.High <= candles[i - k].High || candle.High <= candles[i + k].High)
                    {
                        isPivot = false;
                        break;
                    }
                }
                // Keeps the highest pivot high above the reference price, e.g. pivots at 110 and
                // 115 above an entry of 102 give 115.
                if (isPivot && candle.High > refPrice && (!best.HasValue || candle.High > best.Value))
                    best = candle.High;
            }
            else
            {
                for (int k = 1; k <= strength; k++)
                {
                    if (candle.Low >= candles[i - k].Low || candle.Low >= candles[i + k].Low)
                    {
                        isPivot = false;
                        break;
                    }
                }
                // Keeps the lowest pivot low below the reference price for short setups.
                if (isPivot && candle.Low < refPrice && (!best.HasValue || candle.Low < best.Value))
                    best = candle.Low;
            }
        }
        return best;
    }

    #endregion
}
