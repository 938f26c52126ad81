/*
 * Scans one candle series for trading setups and returns them as signals sorted by strength. Five
 * fixed detectors run: BOS with order block, SMC confluence, CHOCH reversal, FVG rebalance and
 * order-block cluster. An ICT evaluation and any custom setups run after them.
 * ScanAllSetupsWithEvaluation runs each enabled detector on the same candles, gathers every
 * non-null signal, fills in a blank symbol or timeframe, then sorts. Each fixed detector works the
 * same way: it picks a zone the last close sits in (within a buffer), counts confirmations against
 * a minimum, derives stop loss and targets, and rejects a risk-reward below 1. It then locates the
 * entry candle with FindFormationCandle and the bar timing with GetCandleTimingInfo. No static
 * fields are kept, so calls share no state.
 */
using System.Diagnostics.CodeAnalysis;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Database.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// موتور کنترل‌شده محاسبه ستاپ‌های معاملاتی
/// همه محاسبات فقط روی حرکت قطعی قیمت، داده تاریخی و تعادل با روند سراسری اجرا می‌شوند
/// </summary>
public static class TradingSetupDetector
{
    /// <summary>
    /// نتیجه اسکن شامل ستاپ‌ها و ارزیابی ICT دقیق
    /// </summary>
    public class ScanResult
    {
        /// <summary>
        /// ستاپ‌های شناسایی شده
        /// </summary>
        public List<TradingSetupSignal> Signals { get; init; } = [];

        /// <summary>
        /// ارزیابی دقیق چند فاز ICT (در صورت فعال بودن)
        /// </summary>
        public IctStrategyEngine.IctEvaluationResult? IctEvaluation { get; init; }
    }

    #region Internal Helpers

    /// <summary>
    /// Returns the last candle's time and the bar spacing. Needs at least one candle, because
    /// candles[^1] throws on an empty list. The result interval is at least 1.
    /// </summary>
    internal static (long Time, long Interval) GetCandleTimingInfo(
        IReadOnlyList<CandleDto> candles)
    {
        long lastTime = candles[^1].Time;
        // The spacing comes from the first two candles, for example times 0 and 60 give 60; a
        // single candle gives 0 here.
        long interval = candles.Count >= 2
            ? candles[1].Time - candles[0].Time
            : 0;
        // When the first gap is zero or negative and a third candle exists, the second gap is used
        // instead: times 100, 100, 160 give 60.
        if (interval <= 0 && candles.Count >= 3)
            interval = candles[2].Time - candles[1].Time;
        // Clamps the interval to 1, so a single candle or equal timestamps still report 1 second
        // rather than 0 or a negative value.
        return (lastTime, Math.Max(interval, 1));
    }

    /// <summary>
    /// Finds the first candle, from searchStartIndex onward, whose close lies in the zone widened
    /// by buffer on both sides. Returns its index and close. A negative start is treated as 0. If
    /// no close qualifies, or the start is past the end, the last candle is returned. Example: zone
    /// 100–110 with buffer 0.5 accepts closes 99.5 to 110.5, so closes 112 then 109 return the
    /// second candle. Needs a non-empty list.
    /// </summary>
    internal static (int Index, decimal Price) FindFormationCandle(
        IReadOnlyList<CandleDto> candles,
        int searchStartIndex,
        decimal zoneBottom,
        decimal zoneTop,
        decimal buffer)
    {
        // Scans forward, so the earliest matching candle after the start wins, not the nearest to
        // the end.
        for (int i = Math.Max(0, searchStartIndex); i < candles.Count; i++)
        {
            decimal c = candles[i].Close;
            if (c >= zoneBottom - buffer && c <= zoneTop + buffer)
                return (i, c);
        }
        // Fallback when nothing matched; callers always receive a valid index this way.
        return (candles.Count - 1, candles[^1].Close);
    }

    #endregion

    #region Main Scan Orchestrators

    /// <summary>
    /// Shorthand for the full scan. It sets the ICT risk to 3.0 and leaves every other option at
    /// its default, so all phases, the EMA200 filter and all setup types are on. It returns only
    /// the signal list and drops the ICT evaluation.
    /// </summary>
    public static List<TradingSetupSignal> ScanAllSetups(
        IReadOnlyList<CandleDto> candles,
        int strength = 5,
        string symbol = "",
        string timeframe = "",
        IReadOnlyList<(TradingSetup Setup, TradingSetupVersion Version)>? customSetups = null)
    {
        return ScanAllSetupsWithEvaluation(candles, strength, symbol, timeframe, 3.0m, customSetups).Signals;
    }

    /// <summary>
    /// Runs every enabled detector on the same candle list and returns the sorted signals together
    /// with the ICT evaluation. The ict* options, kill-zone and trend options go only to the ICT
    /// engine; the fixed detectors receive only candles and strength.
    /// </summary>
    public static ScanResult ScanAllSetupsWithEvaluation(
        IReadOnlyList<CandleDto> candles,
        int strength = 5,
        string symbol = "",
        string timeframe = "",
        decimal ictMaxRiskPercent = 3.0m,
        IReadOnlyList<(TradingSetup Setup, TradingSetupVersion Version)>? customSetups = null,
        bool useEma200Filter = true,
        IReadOnlyCollection<IctKillZoneType>? enabledKillZones = null,
        KillZoneWindows? killZoneWindows = null,
        bool skipKillZoneFilter = false,
        HtfStructureContext? htfContext = null,
        decimal ictMssMinBodyMultiplier = 1.5m,
        decimal ictFvgOverlapBufferPct = 0.0m,
        long maxMssAgeSeconds = 0,
        decimal minFvgWidthPercent = 0.0m,
        IReadOnlySet<TradingSetupType>? enabledSetups = null,
        bool ictEnterOnTouchCe = true,
        bool ictCapTpAtPreviousSwing = true,
        decimal ictMinAcceptableRR = 1.8m,
        decimal ictSignalFreshnessMaxPct = 1.5m,
        decimal ictSlBufferPercent = 0.5m,
        decimal ictTp1Multiplier = 2.0m,
        bool ictEnableSaveProfit = false,
        IctPhaseFlags enabledPhases = IctPhaseFlags.All,
        decimal ictMinTrendStrengthRatio = 0.0m,
        bool ictMssEntryMode = false,
        TrendDetectionMode trendMode = TrendDetectionMode.Counting,
        int zigZagStrength = 0,
        bool skipTrendFilter = false,
        bool manualDirectionIsLong = true,
        KlineInterval trendTimeframe = KlineInterval.OneHour,
        bool useStructureBreakMss = false)
    {
        // A null enabledSetups enables every type. This filter applies to the fixed detectors and
        // to the ICT signal, but not to custom setups.
        bool IsEnabled(TradingSetupType pv) => enabledSetups is null || enabledSetups.Contains(pv);
        // Null candles throw here, before the count check below.
        ArgumentNullException.ThrowIfNull(candles);

        // Fewer than 15 candles yields an empty result with no ICT evaluation. Each detector
        // repeats this same floor on its own.
        if (candles.Count < 15)
            return new ScanResult();

        var signals = new List<TradingSetupSignal>();

        // 1. BOS + OB Continuation
        if (IsEnabled(TradingSetupType.BosObContinuation))
        {
            // Each detector returns at most one signal, or null when its conditions fail.
            var bosOb = DetectBosObContinuation(candles, strength);
            if (bosOb is not null) signals.Add(bosOb);
        }

        // 2. SMC Confluence
        if (IsEnabled(TradingSetupType.SmcConfluence))
        {
            var smcConf = DetectSmcConfluence(candles, strength);
            if (smcConf is not null) signals.Add(smcConf);
        }

        // 3. CHOCH Reversal
        if (IsEnabled(TradingSetupType.ChochReversal))
        {
            var choch = DetectChochReversal(candles, strength);
            if (choch is not null) signals.Add(choch);
        }

        // 4. FVG Rebalance
        if (IsEnabled(TradingSetupType.FvgRebalance))
        {
            var fvg = DetectFvgRebalance(candles, strength);
            if (fvg is not null) signals.Add(fvg);
        }

        // 5. MTF OB Cluster
        if (IsEnabled(TradingSetupType.MtfOrderBlockCluster))
        {
            // Any exception from order-block detection or from the cluster detector drops only
            // this setup. Signals already found are kept, and the scan goes on.
            try
            {
                // The order blocks for the cluster come from the same candles as the scan.
                var mtfObs = TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
                    candles, strength);
                // The cluster needs at least two blocks; DetectMtfObCluster checks this again,
                // together with the unmitigated count.
                if (mtfObs.Count >= 2)
                {
                    var mtfSignal = DetectMtfObCluster(candles, mtfObs, strength);
                    if (mtfSignal is not null) signals.Add(mtfSignal);
                }
            }
            catch { }
        }

        // 6. ICT Strategy Engine
        IctStrategyEngine.IctEvaluationResult? ictEval = null;
        // The ICT engine runs only when the highest enabled phase from enabledPhases is above
        // zero. Otherwise IctEvaluation stays null.
        if (IctPhaseFlagsExt.HighestEnabled(enabledPhases) > 0)
        {
            // Every ICT option is passed through by name. The strength argument is the same one
            // the fixed detectors use.
            ictEval = IctStrategyEngine.Evaluate(
                candles, strength: strength, maxRiskPercent: ictMaxRiskPercent, useEma200Filter: useEma200Filter, enabledKillZones: enabledKillZones, killZoneWindows: killZoneWindows, skipKillZoneFilter: skipKillZoneFilter, htfContext: htfContext,
                mssMinBodyMultiplier: ictMssMinBodyMultiplier, fvgOverlapBufferPct: ictFvgOverlapBufferPct,
                maxMssAgeSeconds: maxMssAgeSeconds, minFvgWidthPercent: minFvgWidthPercent,
                enterOnTouchCe: ictEnterOnTouchCe, capTpAtPreviousSwing: ictCapTpAtPreviousSwing,
                minAcceptableRR: ictMinAcceptableRR, signalFreshnessMaxPct: ictSignalFreshnessMaxPct,
                slBufferPercent: ictSlBufferPercent, tp1Multiplier: ictTp1Multiplier,
                enableSaveProfit: ictEnableSaveProfit,
                enabledPhases: enabledPhases,
                minTrendStrengthRatio: ictMinTrendStrengthRatio,
                mssEntryMode: ictMssEntryMode,
                trendMode: trendMode,
                zigZagStrength: zigZagStrength,
                useStructureBreakMss: useStructureBreakMss,
            skipTrendFilter: skipTrendFilter,
            manualDirectionIsLong: manualDirectionIsLong,
            trendTimeframe: trendTimeframe);
            // The evaluation is kept in the result even when IctStrategy is disabled; only its
            // signal is left out of the list.
            if (ictEval.Signal is not null && IsEnabled(TradingSetupType.IctStrategy))
                signals.Add(ictEval.Signal);
        }

        // 7. ستاپ‌های سفارشی
        if (customSetups is not null)
        {
            // Custom setups are evaluated in list order, and each may add one signal. An exception
            // in one is swallowed and the next is still tried.
            foreach (var (setup, version) in customSetups)
            {
                try
                {
                    var customSignal = SetupEvaluator.Evaluate(candles, version, setup, symbol, timeframe, strength);
                    if (customSignal is not null)
                        signals.Add(customSignal);
                }
                catch { }
            }
        }

        // تنظیم symbol/timeframe
        if (!string.IsNullOrEmpty(symbol) || !string.IsNullOrEmpty(timeframe))
        {
            // A signal missing a symbol or a timeframe gets the scan's; a field that has a value
            // keeps it.
            foreach (var s in signals)
            {
                if (string.IsNullOrEmpty(s.Symbol)) s.Symbol = symbol;
                if (string.IsNullOrEmpty(s.Timeframe)) s.Timeframe = timeframe;
            }
        }

        // Sorts by Strength, highest first. List.Sort is not stable, so signals of equal strength
        // keep no guaranteed order.
        signals.Sort((a, b) => b.Strength.CompareTo(a.Strength));
        return new ScanResult { Signals = signals, IctEvaluation = ictEval };
    }

    #endregion

    #region BOS + OB Continuation

    /// <summary>
    /// ستاپ تداوم BOS + اردر بلاک
    /// OB تازه آخرین BOS باید در جهت روند سراسری باشد — تطابق با ناحیه تعادل PD یکی از تأییدات است
    /// </summary>
    public static TradingSetupSignal? DetectBosObContinuation(
        IReadOnlyList<CandleDto> candles,
        int strength = 5)
    {
        // Looks for a continuation trade: the latest confirmed BOS, an unmitigated order block
        // with a BOS of the same direction formed before it, and the last close inside that block.
        // At least two confirmations and a risk-reward of 1 or more are required.
        if (candles.Count < 15)
            return null;

        // 1. آخرین BOS تأیید شده
        var bosResults = TechnicalIndicators.DetectConfirmedBOS(candles, strength, 1, 0.0m);
        // Without a confirmed BOS there is no direction, so there is no setup. Only the last entry
        // of the list is used after this point.
        if (bosResults.Count == 0)
            return null;

        // 2. اردر بلاک‌های تازه
        var obs = TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
            candles, strength, requireBOS: true);

        // جهت روند سراسری
        var latestBos = bosResults[^1];
        var lastCandle = candles[^1];
        var currentPrice = lastCandle.Close;
        bool isBullishBos = latestBos.Type == BOSType.Bullish;

        // 3. یافتن OB تازه در جهت BOS
        OrderBlockDto? relevantOb = null;
        // Walks the blocks from the end of the list backwards. The first unmitigated block with
        // HasBOS, of the BOS's type and with a candle index before the BOS candle, is chosen.
        for (int i = obs.Count - 1; i >= 0; i--)
        {
            var ob = obs[i];
            if (!ob.IsMitigated && ob.HasBOS)
            {
                if (isBullishBos && ob.Type == OrderBlockType.Bullish && ob.CandleIndex < latestBos.CandleIndex)
                { relevantOb = ob; break; }
                if (!isBullishBos && ob.Type == OrderBlockType.Bearish && ob.CandleIndex < latestBos.CandleIndex)
                { relevantOb = ob; break; }
            }
        }

        if (relevantOb is null)
            return null;

        // The chosen block's range drives the buffer, the stop and the strength logic below.
        var ob2 = relevantOb.Value;
        decimal obRange = ob2.TopPrice - ob2.BottomPrice;
        // A zero-height or inverted block is rejected, so every buffer and risk computed from
        // obRange is positive.
        if (obRange <= 0)
            return null;

        // 4. "درگیر شده" بودن قیمت در ناحیه OB
        decimal touchBuffer = obRange * 0.05m; // ۵٪ بافر
        // The close must sit inside the block widened by 5% of its range. For block 100–110 the
        // buffer is 0.5, so closes from 99.5 to 110.5 pass.
        bool priceOnOb;
        if (isBullishBos)
            priceOnOb = currentPrice >= ob2.BottomPrice - touchBuffer && currentPrice <= ob2.TopPrice + touchBuffer;
        else
            priceOnOb = currentPrice >= ob2.BottomPrice - touchBuffer && currentPrice <= ob2.TopPrice + touchBuffer;

        if (!priceOnOb)
            return null;

        // 5. شمارش تأییدات
        var confirmations = new List<SetupConfirmation>();

        // This confirmation is always true. The next two are true too, because the block was
        // chosen as unmitigated with HasBOS. The count is therefore 3 to 5 out of 5.
        confirmations.Add(new SetupConfirmation
        {
            Name = "BOS تأیید شده",
            IsConfirmed = true,
            Description = $"{(isBullishBos ? "صعودی" : "نزولی")} @ {latestBos.Price:N2}"
        });

        confirmations.Add(new SetupConfirmation
        {
            Name = "OB تازه (Unmitigated)",
            IsConfirmed = !ob2.IsMitigated,
            Description = $"{ob2.Type} @ {ob2.BottomPrice:N2}-{ob2.TopPrice:N2}"
        });

        confirmations.Add(new SetupConfirmation
        {
            Name = "OB دارای BOS",
            IsConfirmed = ob2.HasBOS,
            Description = ob2.HasBOS ? "تأیید ساختاری" : "بدون تأیید"
        });

        // چک FVG نزدیک OB
        var gaps = TechnicalIndicators.FindFairValueGapsWithMitigationStatus(candles);
        bool hasFvgNearby = false;
        // Looks for the first unmitigated gap of the BOS's direction whose price range overlaps
        // the block, edges included. For example, gap 108–112 overlaps block 100–110.
        foreach (var gap in gaps)
        {
            if (!gap.IsMitigated && (isBullishBos ? gap.Type == GapType.Bullish : gap.Type == GapType.Bearish))
            {
                // FVG در ناحیه اردر بلاک
                if (gap.BottomPrice <= ob2.TopPrice && gap.TopPrice >= ob2.BottomPrice)
                {
                    hasFvgNearby = true;
                    break;
                }
            }
        }

        confirmations.Add(new SetupConfirmation
        {
            Name = "FVG همپوشان",
            IsConfirmed = hasFvgNearby,
            Description = hasFvgNearby ? "FVG تازه در ناحیه OB" : "بدون FVG"
        });

        // قیمت در ناحیه Discount/Premium مناسب
        var pdZone = TechnicalIndicators.CalculatePremiumDiscount(candles, strength, 0.0m);
        bool inDiscountZone = false;
        // A bullish setup needs the close below equilibrium and a bearish one needs it above. With
        // no premium/discount result the confirmation stays false.
        if (pdZone is not null)
        {
            if (isBullishBos)
                inDiscountZone = currentPrice < pdZone.Equilibrium;
            else
                inDiscountZone = currentPrice > pdZone.Equilibrium;
        }
        confirmations.Add(new SetupConfirmation
        {
            Name = isBullishBos ? "ناحیه Discount" : "ناحیه Premium",
            IsConfirmed = inDiscountZone,
            Description = pdZone is null ? "داده ناکافی" : $"EQ: {pdZone.Equilibrium:N2} | قیمت: {(inDiscountZone ? "مناسب" : "نامناسب")}"
        });

        // Counts the true entries; the minimum checked just below is 2.
        int confCount = confirmations.Count(c => c.IsConfirmed);
        if (confCount < 2)
            return null;

        // 6. سطوح معامله
        decimal suggestedSl, suggestedTp1, suggestedTp2;
        // For a bullish setup, the stop sits 10% of the range below the block, TP1 is the BOS
        // price, and TP2 adds half the distance from the block bottom to the BOS. Block 100–110
        // with BOS 120 gives SL 99, TP1 120 and TP2 130.
        if (isBullishBos)
        {
            suggestedSl = ob2.BottomPrice - obRange * 0.1m;
            suggestedTp1 = latestBos.Price;
            suggestedTp2 = latestBos.Price + (latestBos.Price - ob2.BottomPrice) * 0.5m;
        }
        else
        {
            // Mirror of the bullish case. Block 100–110 with BOS 90 gives SL 111, TP1 90 and TP2
            // 90 − (110 − 90) × 0.5 = 80.
            suggestedSl = ob2.TopPrice + obRange * 0.1m;
            suggestedTp1 = latestBos.Price;
            suggestedTp2 = latestBos.Price - (ob2.TopPrice - latestBos.Price) * 0.5m;
        }

        // Risk and reward are measured from the last close, not from the suggested entry. Close
        // 105, SL 99 and TP1 120 give risk 6, reward 15 and R:R 2.5.
        decimal risk = Math.Abs(currentPrice - suggestedSl);
        decimal reward = Math.Abs(suggestedTp1 - currentPrice);
        // A zero risk gives R:R 0, which the check below rejects.
        decimal rr = risk > 0 ? reward / risk : 0;
        if (rr < 1.0m)
            return null;

        // Maps the confirmation count to strength 2 to 5; here the count is 3 to 5, so strength is
        // 3 to 5.
        int strength2 = confCount switch { >= 5 => 5, 4 => 4, 3 => 3, _ => 2 };
        // Searches from the BOS candle for the first close inside the buffered block. The signal's
        // CurrentPrice is that candle's close, not the last close.
        var (entryIdx, entryCurPrice) = FindFormationCandle(
            candles, latestBos.CandleIndex, ob2.BottomPrice, ob2.TopPrice, touchBuffer);
        var (lastTime, interval) = GetCandleTimingInfo(candles);

        // SuggestedEntry is the block top for bullish setups and the bottom for bearish ones.
        // DetectedAtUtc is the wall clock, not a candle time.
        return new TradingSetupSignal
        {
            SetupType = TradingSetupType.BosObContinuation,
            Direction = isBullishBos ? SetupDirection.Bullish : SetupDirection.Bearish,
            Strength = strength2,
            CurrentPrice = entryCurPrice,
            SuggestedEntry = isBullishBos ? ob2.TopPrice : ob2.BottomPrice,
            SuggestedStopLoss = suggestedSl,
            SuggestedTakeProfit1 = suggestedTp1,
            SuggestedTakeProfit2 = suggestedTp2,
            RiskRewardRatio = rr,
            DetectedAtUtc = DateTime.UtcNow,
            EntryCandleIndex = entryIdx,
            EntryCandleTimestamp = candles[entryIdx].Time,
            LastCandleTimestamp = lastTime,
            CandleIntervalSeconds = interval,
            ConfirmationCount = confCount,
            MaxConfirmations = confirmations.Count,
            Confirmations = confirmations,
            Summary = $"ستاپ BOS+OB: {(isBullishBos ? "صعودی" : "نزولی")} | {confCount}/{confirmations.Count} تأیید | R:R {rr:F1}",
            EntryZoneDescription = $"{ob2.Type} OB @ {ob2.BottomPrice:N2}-{ob2.TopPrice:N2}"
        };
    }

    #endregion

    #region SMC Confluence

    /// <summary>
    /// ستاپ تلاقی مفاهیم SMC
    /// </summary>
    public static TradingSetupSignal? DetectSmcConfluence(
        IReadOnlyList<CandleDto> candles,
        int strength = 5)
    {
        // Confluence setup: the trend comes from the counts of structure points, then the newest
        // unmitigated block in that direction must hold the last close. At least three
        // confirmations are required.
        if (candles.Count < 15)
            return null;

        // 1. روند
        var structurePoints = TechnicalIndicators.DetectMarketStructure(candles, strength, 0.0m);
        // Needs at least four structure points before the trend counts are trusted.
        if (structurePoints.Count < 4)
            return null;

        var stats = TechnicalIndicators.CalculateMarketStructureStatistics(structurePoints);
        // The trend is bullish when HH + HL exceeds LH + LL, and bearish in the reverse case. HH
        // 2, HL 1, LH 1, LL 1 gives 3 > 2, which is bullish. A tie sets neither flag, and the
        // method returns null.
        bool bullishTrend = stats.HigherHighCount + stats.HigherLowCount > stats.LowerHighCount + stats.LowerLowCount;
        bool bearishTrend = stats.LowerHighCount + stats.LowerLowCount > stats.HigherHighCount + stats.HigherLowCount;
        if (!bullishTrend && !bearishTrend)
            return null;

        bool isBullish = bullishTrend;

        // 2. اردر بلاک مرکزی
        var obs = TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
            candles, strength);

        // یافتن اردر بلاک تازه و خاص در جهت روند
        OrderBlockDto? keyOb = null;
        // Takes the newest unmitigated block in the trend direction. No BOS is required on the
        // block.
        for (int i = obs.Count - 1; i >= 0; i--)
        {
            var ob = obs[i];
            if (!ob.IsMitigated)
            {
                if (isBullish && ob.Type == OrderBlockType.Bullish)
                { keyOb = ob; break; }
                if (!isBullish && ob.Type == OrderBlockType.Bearish)
                { keyOb = ob; break; }
            }
        }
        // No unmitigated block in the trend direction means no setup.
        if (keyOb is null)
            return null;

        var lastCandle = candles[^1];
        var ob2 = keyOb.Value;
        var currentPrice = lastCandle.Close;
        decimal obRange = ob2.TopPrice - ob2.BottomPrice;
        // Zero or negative block height is rejected before it is used as a buffer and stop base.
        if (obRange <= 0)
            return null;

        // 3. قیمت در ناحیه OB
        decimal touchBuffer = obRange * 0.1m;
        // The buffer here is 10% of the range: block 100–110 accepts closes from 99 to 111.
        bool priceOnOb = currentPrice >= ob2.BottomPrice - touchBuffer && currentPrice <= ob2.TopPrice + touchBuffer;
        if (!priceOnOb)
            return null;

        // 4. تلاقی
        var confirmations = new List<SetupConfirmation>();

        // Always true, since reaching this point requires a trend.
        confirmations.Add(new SetupConfirmation
        {
            Name = "ساختار بازار",
            IsConfirmed = true,
            Description = isBullish
                ? $"HH:{stats.HigherHighCount} HL:{stats.HigherLowCount} — صعودی"
                : $"LH:{stats.LowerHighCount} LL:{stats.LowerLowCount} — نزولی"
        });

        // Uses the plain BOS detection, not the confirmed variant. && binds tighter than ||, so
        // only the last BOS of the matching type counts.
        var bosList = TechnicalIndicators.DetectBreakOfStructure(candles, strength, 0.0m);
        bool hasAlignedBos = false;
        if (bosList.Count > 0)
        {
            var lastBos = bosList[^1];
            hasAlignedBos = isBullish && lastBos.Type == BOSType.Bullish || !isBullish && lastBos.Type == BOSType.Bearish;
        }
        confirmations.Add(new SetupConfirmation
        {
            Name = "BOS هم‌جهت",
            IsConfirmed = hasAlignedBos,
            Description = hasAlignedBos ? "آخرین BOS هم‌جهت با روند" : "BOS ناهم‌جهت"
        });

        // Requires both HasFVG and HasBOS on the block; block selection checked neither.
        confirmations.Add(new SetupConfirmation
        {
            Name = $"OB با FVG تازه",
            IsConfirmed = ob2.HasFVG && ob2.HasBOS,
            Description = $"OB+FVG @ {ob2.BottomPrice:N2}-{ob2.TopPrice:N2}"
        });

        var pd = TechnicalIndicators.CalculatePremiumDiscount(candles, strength, 0.0m);
        bool inCorrectZone = false;
        if (pd is not null)
        {
            if (isBullish) inCorrectZone = currentPrice < pd.Equilibrium; // Discount
            else inCorrectZone = currentPrice > pd.Equilibrium; // Premium
        }
        confirmations.Add(new SetupConfirmation
        {
            Name = isBullish ? "Discount Zone" : "Premium Zone",
            IsConfirmed = inCorrectZone,
            Description = pd is not null ? $"EQ: {pd.Equilibrium:N2}" : "داده ناکافی"
        });

        // Always true, because the block was chosen unmitigated. With the structure confirmation,
        // the count starts at 2, so one more of the other three is needed to reach 3.
        confirmations.Add(new SetupConfirmation
        {
            Name = "OB تازه",
            IsConfirmed = !ob2.IsMitigated,
            Description = ob2.IsMitigated ? "مصرف شده" : "تازه و فعال"
        });

        int confCount = confirmations.Count(c => c.IsConfirmed);
        if (confCount < 3)
            return null;

        // 5. سطوح معامله
        decimal suggestedSl, suggestedTp1, suggestedTp2;
        if (isBullish)
        {
            suggestedSl = ob2.BottomPrice - obRange * 0.1m;
            // TP1 is the price of the last High point in the structure list. With none, it
            // defaults to the close, which gives zero reward and R:R 0, so the setup is rejected.
            var lastSwingHigh = structurePoints.Where(s => s.Type == SwingType.High).Select(s => s.Price).DefaultIfEmpty(currentPrice).Last();
            suggestedTp1 = lastSwingHigh;
            // TP2 extends TP1 by half its distance from the block bottom. Block 100–110 with swing
            // 130 gives SL 99, TP1 130 and TP2 145.
            suggestedTp2 = suggestedTp1 + (suggestedTp1 - ob2.BottomPrice) * 0.5m;
        }
        else
        {
            suggestedSl = ob2.TopPrice + obRange * 0.1m;
            // Mirror for bearish setups: the last Low point, or the close, and TP2 extends below
            // TP1 by half its distance from the block top.
            var lastSwingLow = structurePoints.Where(s => s.Type == SwingType.Low).Select(s => s.Price).DefaultIfEmpty(currentPrice).Last();
            suggestedTp1 = lastSwingLow;
            suggestedTp2 = suggestedTp1 - (ob2.TopPrice - suggestedTp1) * 0.5m;
        }

        // As in the other detectors, R:R is measured from the last close, and a value below 1
        // rejects the setup.
        decimal risk = Math.Abs(currentPrice - suggestedSl);
        decimal reward = Math.Abs(suggestedTp1 - currentPrice);
        decimal rr = risk > 0 ? reward / risk : 0;
        if (rr < 1.0m)
            return null;

        // The count is 3 to 5 here, so strength is 3 to 5.
        int strength2 = confCount switch { >= 5 => 5, 4 => 4, 3 => 3, _ => 2 };
        // The entry search starts on the candle after the block. CurrentPrice is then re-read from
        // that candle, the same close FindFormationCandle returned.
        var (entryIdx, _) = FindFormationCandle(
            candles, ob2.CandleIndex + 1, ob2.BottomPrice, ob2.TopPrice, touchBuffer);
        decimal entryCurPrice = candles[entryIdx].Close;
        var (lastTime, interval) = GetCandleTimingInfo(candles);

        // Entry is the block edge, as in the BOS setup; the stop and targets come from the
        // structure swings above.
        return new TradingSetupSignal
        {
            SetupType = TradingSetupType.SmcConfluence,
            Direction = isBullish ? SetupDirection.Bullish : SetupDirection.Bearish,
            Strength = strength2,
            CurrentPrice = entryCurPrice,
            SuggestedEntry = isBullish ? ob2.TopPrice : ob2.BottomPrice,
            SuggestedStopLoss = suggestedSl,
            SuggestedTakeProfit1 = suggestedTp1,
            SuggestedTakeProfit2 = suggestedTp2,
            RiskRewardRatio = rr,
            DetectedAtUtc = DateTime.UtcNow,
            EntryCandleIndex = entryIdx,
            EntryCandleTimestamp = candles[entryIdx].Time,
            LastCandleTimestamp = lastTime,
            CandleIntervalSeconds = interval,
            ConfirmationCount = confCount,
            MaxConfirmations = confirmations.Count,
            Confirmations = confirmations,
            Summary = $"ستاپ SMC: {(isBullish ? "صعودی" : "نزولی")} | {confCount}/{confirmations.Count} تأیید | R:R {rr:F1}",
            EntryZoneDescription = $"{ob2.Type} OB+FVG @ {ob2.BottomPrice:N2}-{ob2.TopPrice:N2}"
        };
    }

    #endregion

    #region CHOCH Reversal

    /// <summary>
    /// ستاپ برگشت CHOCH + اردر بلاک
    /// OB تازه باید در جهت ساختار جدید CHOCH باشد؛ MSS یکی از تأییدات است
    /// ویرایش “فرآیند تحلیل بازار”: CHOCH در انتهای بازه = شروع روند جدید
    /// </summary>
    public static TradingSetupSignal? DetectChochReversal(
        IReadOnlyList<CandleDto> candles,
        int strength = 5)
    {
        // Reversal setup: CHOCH events are walked from newest to oldest. The first one that has a
        // matching unmitigated block, price on that block, at least two confirmations and R:R ≥ 1
        // produces the signal.
        if (candles.Count < 15)
            return null;

        // With no CHOCH at all there is nothing to reverse from.
        var chochList = TechnicalIndicators.DetectCHOCH(candles, strength, 0.0m);
        if (chochList.Count == 0)
            return null;

        var lastCandle = candles[^1];
        // The last close is fixed for all CHOCH candidates tried below.
        var currentPrice = lastCandle.Close;

        // CHOCH باید در انتهای بازه باشد — حداقل در ۴۰٪ آخر نمودار
        int minRecentIndex = (int)(candles.Count * 0.4);

        // اردر بلاک‌های تازه در جهت CHOCH
        var obs = TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
            candles, strength);

        // شیفت‌های ساختار بازار برای تأیید MSS
        var mssList = TechnicalIndicators.DetectMarketStructureShifts(candles,
            candles.Count >= 3 && (candles[1].Time - candles[0].Time) > 0 ? candles[1].Time - candles[0].Time : 0,
            "#00C851", "#FF3547");

        // محاسبه Premium/Discount
        var pd = TechnicalIndicators.CalculatePremiumDiscount(candles, strength, 0.0m);
        // The structure points are computed once and reused for the stop-loss swing lookup of
        // every candidate.
        var structurePoints = TechnicalIndicators.DetectMarketStructure(candles, strength, 0.0m);

        // بررسی آخرین CHOCH + OB تازه هم‌جهت
        for (int chIdx = chochList.Count - 1; chIdx >= 0; chIdx--)
        {
            var choch = chochList[chIdx];
            // Walks from the end of the list. Once a CHOCH lies before 40% of the series the loop
            // stops, and older entries are never checked. With 100 candles the cutoff index is 40,
            // so a CHOCH at 39 ends the search.
            if (choch.CandleIndex < minRecentIndex)
                break;

            bool chochIsBullish = choch.Type == CHOCHType.BullishReversal;

            // جستجوی اردر بلاک تازه در جهت CHOCH
            OrderBlockDto? relevantOb = null;
            // Only an upper bound is applied: the CHOCH index plus 30, capped at Count. A block of
            // matching type formed before the CHOCH also qualifies. For a CHOCH at 80 in 100
            // candles the bound is 100.
            int obSearchEnd = Math.Min(choch.CandleIndex + 30, candles.Count ); // حداکثر ۳۰ کندل
            for (int i = obs.Count - 1; i >= 0; i--)
            {
                var ob = obs[i];
                if (!ob.IsMitigated && ob.CandleIndex <= obSearchEnd)
                {
                    if (chochIsBullish && ob.Type == OrderBlockType.Bullish)
                    { relevantOb = ob; break; }
                    if (!chochIsBullish && ob.Type == OrderBlockType.Bearish)
                    { relevantOb = ob; break; }
                }
            }

            // Without a matching block, the next older CHOCH is tried instead of returning.
            if (relevantOb is null)
                continue;

            var ob2 = relevantOb.Value;
            decimal obRange = ob2.TopPrice - ob2.BottomPrice;
            if (obRange <= 0) continue;

            // قیمت در ناحیه OB
            decimal touchBuffer = obRange * 0.3m;
            // This detector uses the widest buffer, 30% of the range: block 100–110 accepts closes
            // from 97 to 113.
            bool priceOnOb = currentPrice >= ob2.BottomPrice - touchBuffer && currentPrice <= ob2.TopPrice + touchBuffer;
            if (!priceOnOb)
                continue;

            // تأییدات
            var confirmations = new List<SetupConfirmation>();

            // Both this confirmation and the next are true by construction, so the count is 2 to 4
            // and the minimum of 2 is always met.
            confirmations.Add(new SetupConfirmation
            {
                Name = $"CHOCH شناسایی شده",
                IsConfirmed = true,
                Description = $"{(chochIsBullish ? "برگشت صعودی" : "برگشت نزولی")} @ {choch.Price:N2}"
            });

            confirmations.Add(new SetupConfirmation
            {
                Name = $"OB تازه",
                IsConfirmed = !ob2.IsMitigated,
                Description = $"{ob2.Type} @ {ob2.BottomPrice:N2}-{ob2.TopPrice:N2}"
            });

            // چک MSS تأیید شده
            bool hasMss = false;
            // Compares only the last MSS in the list with the CHOCH direction.
            if (mssList.Count > 0)
            {
                var lastMss = mssList[^1];
                hasMss = chochIsBullish && lastMss.Type == MssType.Bullish
                         || !chochIsBullish && lastMss.Type == MssType.Bearish;
            }
            confirmations.Add(new SetupConfirmation
            {
                Name = $"MSS تأیید",
                IsConfirmed = hasMss,
                Description = hasMss ? "شیفت ساختار تأیید شده" : "بدون MSS"
            });

            // Premium/Discount zone
            bool inSetupZone = false;
            if (pd is not null)
            {
                inSetupZone = chochIsBullish
                    ? currentPrice < pd.Equilibrium  // Discount
                    : currentPrice > pd.Equilibrium; // Premium
            }
            confirmations.Add(new SetupConfirmation
            {
                Name = chochIsBullish ? "Discount Zone" : "Premium Zone",
                IsConfirmed = inSetupZone,
                Description = pd is not null ? $"EQ: {pd.Equilibrium:N2}" : "داده ناکافی"
            });

            int chConfCount = confirmations.Count(c => c.IsConfirmed);
            if (chConfCount < 2)
                continue;

            // سطوح معامله
            decimal suggestedSl, suggestedTp1, suggestedTp2;
            if (chochIsBullish)
            {
                // For a bullish setup, the stop sits below the lower of the block bottom and the
                // last swing low at or before the CHOCH, minus 10% of the range. Block 100–110
                // with swing low 98 gives SL 97; a CHOCH at 120 gives TP1 120 and TP2 120 + 23 ×
                // 0.5 = 131.5.
                var swingLow = structurePoints.Where(s => s.Type == SwingType.Low && s.CandleIndex <= choch.CandleIndex)
                                               .Select(s => s.Price).DefaultIfEmpty(ob2.BottomPrice).Last();
                suggestedSl = Math.Min(ob2.BottomPrice, swingLow) - obRange * 0.1m;
                suggestedTp1 = choch.Price;
                suggestedTp2 = choch.Price + (choch.Price - suggestedSl) * 0.5m;
            }
            else
            {
                // Mirror for bearish setups: block 100–110 with swing high 112 gives SL 113; a
                // CHOCH at 90 gives TP2 90 − 23 × 0.5 = 78.5.
                var swingHigh = structurePoints.Where(s => s.Type == SwingType.High && s.CandleIndex <= choch.CandleIndex)
                                                .Select(s => s.Price).DefaultIfEmpty(ob2.TopPrice).Last();
                suggestedSl = Math.Max(ob2.TopPrice, swingHigh) + obRange * 0.1m;
                suggestedTp1 = choch.Price;
                suggestedTp2 = choch.Price - (suggestedSl - choch.Price) * 0.5m;
            }

            decimal risk = Math.Abs(currentPrice - suggestedSl);
            // Reward is the distance from the last close to the CHOCH price, which equals TP1.
            decimal reward = Math.Abs(choch.Price - currentPrice);
            decimal rr = risk > 0 ? reward / risk : 0;
            // A poor R:R skips to the next older CHOCH, so an older candidate can still succeed.
            if (rr < 1.0m)
                continue;

            // A count of 2 maps to strength 3, 3 to 4, and 4 to 5.
            int strength2 = chConfCount switch { >= 4 => 5, 3 => 4, 2 => 3, _ => 2 };
            // The entry search starts at the CHOCH candle, using the same 30% buffer.
            var (entryIdx, currentPriceAtEntry) = FindFormationCandle(
                candles, choch.CandleIndex, ob2.BottomPrice, ob2.TopPrice, touchBuffer);
            var (lastTime, interval) = GetCandleTimingInfo(candles);

            // Returns on the first qualifying CHOCH, which is the newest one that passes every
            // check.
            return new TradingSetupSignal
            {
                SetupType = TradingSetupType.ChochReversal,
                Direction = chochIsBullish ? SetupDirection.Bullish : SetupDirection.Bearish,
                Strength = strength2,
                CurrentPrice = currentPriceAtEntry,
                SuggestedEntry = chochIsBullish ? ob2.TopPrice : ob2.BottomPrice,
                SuggestedStopLoss = suggestedSl,
                SuggestedTakeProfit1 = suggestedTp1,
                SuggestedTakeProfit2 = suggestedTp2,
                RiskRewardRatio = rr,
                DetectedAtUtc = DateTime.UtcNow,
                EntryCandleIndex = entryIdx,
                EntryCandleTimestamp = candles[entryIdx].Time,
                LastCandleTimestamp = lastTime,
                CandleIntervalSeconds = interval,
                ConfirmationCount = chConfCount,
                MaxConfirmations = confirmations.Count,
                Confirmations = confirmations,
                Summary = $"ستاپ CHOCH: {(chochIsBullish ? "برگشت صعودی" : "برگشت نزولی")} | {chConfCount}/{confirmations.Count} تأیید | R:R {rr:F1}",
                EntryZoneDescription = $"CHOCH {choch.Type} + OB @ {ob2.BottomPrice:N2}-{ob2.TopPrice:N2}"
            };
        }

        // Reached when every CHOCH from the recent part of the series failed a check.
        return null;
    }

    #endregion

    #region MTF Order Block Cluster

    /// <summary>
    /// ستاپ خوشه‌سازی اردر بلاک‌های MTF
    /// </summary>
    public static TradingSetupSignal? DetectMtfObCluster(
        IReadOnlyList<CandleDto> currentCandles,
        IReadOnlyList<OrderBlockDto> mtfOrderBlocks,
        int strength = 5)
    {
        // Cluster setup: among the unmitigated blocks, picks the one overlapped by the most
        // others. Price must sit on it, with at least two confirmations. In the scan, the blocks
        // come from the same candles.
        if (currentCandles.Count < 15 || mtfOrderBlocks.Count < 2)
            return null;

        var lastCandle = currentCandles[^1];
        var currentPrice = lastCandle.Close;

        // Mitigated blocks are dropped first, and at least two active ones must remain.
        var activeObs = mtfOrderBlocks.Where(ob => !ob.IsMitigated).ToList();
        if (activeObs.Count < 2)
            return null;

        // بهترین ناحیه همپوشان — اردر بلاک با بیشترین OB های همپوشان
        OrderBlockDto? bestOb = null;
        int bestOverlapCount = 0;
        // Counts the blocks whose range overlaps each block, itself included, so every count is at
        // least 1. A strict > keeps the first block on ties. Blocks A 100–110, B 105–115 and C
        // 120–130 give A 2, B 2 and C 1, so A is chosen.
        foreach (var ob in activeObs)
        {
            int overlapCount = 0;
            foreach (var other in activeObs)
            {
                if (other.BottomPrice <= ob.TopPrice && other.TopPrice >= ob.BottomPrice)
                    overlapCount++;
            }
            if (overlapCount > bestOverlapCount)
            {
                bestOverlapCount = overlapCount;
                bestOb = ob;
            }
        }

        // A count of 2 means the block plus one other overlapping block.
        if (!bestOb.HasValue || bestOverlapCount < 2)
            return null;

        var ob2 = bestOb.Value;
        decimal obRange = ob2.TopPrice - ob2.BottomPrice;
        // Zero-height blocks are rejected before they are used as a buffer base.
        if (obRange <= 0) return null;

        decimal touchBuffer = obRange * 0.15m;
        // The buffer is 15% of the range: block 100–110 accepts closes from 98.5 to 111.5.
        bool priceOnOb = currentPrice >= ob2.BottomPrice - touchBuffer && currentPrice <= ob2.TopPrice + touchBuffer;
        if (!priceOnOb)
            return null;

        // Direction comes from the chosen block's type, not from market structure.
        bool isBullish = ob2.Type == OrderBlockType.Bullish;

        var confirmations = new List<SetupConfirmation>
        {
            new()
            {
                // Always true here, since bestOverlapCount is at least 2; one of the three
                // remaining checks is needed.
                Name = "تراکم MTF",
                IsConfirmed = bestOverlapCount >= 2,
                Description = $"{bestOverlapCount} اردر بلاک همپوشان"
            }
        };

        var structurePoints = TechnicalIndicators.DetectMarketStructure(currentCandles, strength, 0.0m);
        // With fewer than two structure points the stats stay default, and alignedOk is false
        // anyway.
        var stats = structurePoints.Count >= 2
            ? TechnicalIndicators.CalculateMarketStructureStatistics(structurePoints)
            : default;
        bool alignedOk = structurePoints.Count >= 2 &&
                         (isBullish && stats.HigherHighCount + stats.HigherLowCount > stats.LowerHighCount + stats.LowerLowCount
                       || !isBullish && stats.LowerHighCount + stats.LowerLowCount > stats.HigherHighCount + stats.HigherLowCount);
        confirmations.Add(new SetupConfirmation
        {
            Name = "ساختار هم‌جهت",
            IsConfirmed = alignedOk,
            Description = alignedOk ? "ساختار تأیید شده" : "ساختار ناهم‌جهت"
        });

        var bosList = TechnicalIndicators.DetectBreakOfStructure(currentCandles, strength, 0.0m);
        bool hasAlignedBos = false;
        if (bosList.Count > 0)
        {
            var lastBos = bosList[^1];
            hasAlignedBos = isBullish && lastBos.Type == BOSType.Bullish
                            || !isBullish && lastBos.Type == BOSType.Bearish;
        }
        confirmations.Add(new SetupConfirmation
        {
            Name = "BOS هم‌جهت",
            IsConfirmed = hasAlignedBos,
            Description = hasAlignedBos ? "BOS تأیید شده" : "بدون BOS"
        });

        var pd = TechnicalIndicators.CalculatePremiumDiscount(currentCandles, strength, 0.0m);
        // A missing premium/discount result makes this confirmation false.
        bool inCorrectZone = pd is not null && (isBullish ? currentPrice < pd.Equilibrium : currentPrice > pd.Equilibrium);
        confirmations.Add(new SetupConfirmation
        {
            Name = isBullish ? "Discount Zone" : "Premium Zone",
            IsConfirmed = inCorrectZone,
            Description = pd is not null ? $"EQ: {pd.Equilibrium:N2}" : "داده ناکافی"
        });

        int confCount = confirmations.Count(c => c.IsConfirmed);
        if (confCount < 2)
            return null;

        decimal suggestedSl, suggestedTp1, suggestedTp2;
        if (isBullish)
        {
            // For a bullish setup, the stop sits 20% of the range below the block. TP1 is the last
            // swing high, or the close × 1.02 when there is none; close 100 gives 102. TP2 adds
            // 30% of TP1's distance from the bottom: block 100–110 with swing 130 gives SL 98 and
            // TP2 139.
            suggestedSl = ob2.BottomPrice - obRange * 0.2m;
            var swingHigh = structurePoints.Where(s => s.Type == SwingType.High).Select(s => s.Price).DefaultIfEmpty(currentPrice * 1.02m).Last();
            suggestedTp1 = swingHigh;
            suggestedTp2 = suggestedTp1 + (suggestedTp1 - ob2.BottomPrice) * 0.3m;
        }
        else
        {
            // Mirror for bearish setups, defaulting to the close × 0.98 when there is no swing
            // low.
            suggestedSl = ob2.TopPrice + obRange * 0.2m;
            var swingLow = structurePoints.Where(s => s.Type == SwingType.Low).Select(s => s.Price).DefaultIfEmpty(currentPrice * 0.98m).Last();
            suggestedTp1 = swingLow;
            suggestedTp2 = suggestedTp1 - (ob2.TopPrice - suggestedTp1) * 0.3m;
        }

        // R:R is measured from the last close, and values below 1 reject the setup.
        decimal risk = Math.Abs(currentPrice - suggestedSl);
        decimal reward = Math.Abs(suggestedTp1 - currentPrice);
        decimal rr = risk > 0 ? reward / risk : 0;
        if (rr < 1.0m)
            return null;

        // The maximum count here is 4, so strength ranges from 2 to 4.
        int strength2 = confCount switch { 4 => 4, 3 => 3, _ => 2 };
        // The entry search starts on the candle after the block, using the 15% buffer.
        var (entryIdx, curPrice) = FindFormationCandle(
            currentCandles, ob2.CandleIndex + 1, ob2.BottomPrice, ob2.TopPrice, touchBuffer);
        var (lastTime, interval) = GetCandleTimingInfo(currentCandles);

        // Summary reports the overlap count rather than the confirmation count.
        return new TradingSetupSignal
        {
            SetupType = TradingSetupType.MtfOrderBlockCluster,
            Direction = isBullish ? SetupDirection.Bullish : SetupDirection.Bearish,
            Strength = strength2,
            CurrentPrice = curPrice,
            SuggestedEntry = isBullish ? ob2.TopPrice : ob2.BottomPrice,
            SuggestedStopLoss = suggestedSl,
            SuggestedTakeProfit1 = suggestedTp1,
            SuggestedTakeProfit2 = suggestedTp2,
            RiskRewardRatio = rr,
            DetectedAtUtc = DateTime.UtcNow,
            EntryCandleIndex = entryIdx,
            EntryCandleTimestamp = currentCandles[entryIdx].Time,
            LastCandleTimestamp = lastTime,
            CandleIntervalSeconds = interval,
            ConfirmationCount = confCount,
            MaxConfirmations = confirmations.Count,
            Confirmations = confirmations,
            Summary = $"ستاپ MTF-OB: {(isBullish ? "صعودی" : "نزولی")} | {bestOverlapCount} OB همپوشان | R:R {rr:F1}",
            EntryZoneDescription = $"MTF Cluster ({bestOverlapCount}x) @ {ob2.BottomPrice:N2}-{ob2.TopPrice:N2}"
        };
    }

    #endregion

    #region FVG Rebalance

    /// <summary>
    /// ستاپ پر شدن FVG با تأیید روند
    /// </summary>
    public static TradingSetupSignal? DetectFvgRebalance(
        IReadOnlyList<CandleDto> candles,
        int strength = 5)
    {
        // Gap rebalance setup: takes the largest unmitigated gap whose buffered range holds the
        // last close. It requires two confirmations and targets the last swing in the gap's
        // direction.
        if (candles.Count < 15)
            return null;

        // The gaps come from the FVG search; without any gap there is no setup.
        var fvgs = TechnicalIndicators.FindFairValueGapsWithMitigationStatus(candles);
        if (fvgs.Count == 0)
            return null;

        var lastCandle = candles[^1];
        var currentPrice = lastCandle.Close;

        // یافتن بزرگ‌ترین FVG فعال و تازه که قیمت روی آن باشد
        var relevantFvgs = fvgs.Where(g => !g.IsMitigated && g.GetSize() > 0)
                               .OrderByDescending(g => g.GetSize())
                               .ToList();
        // relevantFvgs holds the unmitigated gaps with a positive GetSize(), largest first.
        if (relevantFvgs.Count == 0)
            return null;

        GapDto? activeFvg = null;
        // The first gap in that order whose range, widened by 15% of its GetSize(), contains the
        // close wins. A size of 10 gives a buffer of 1.5 on each side.
        foreach (var gap in relevantFvgs)
        {
            decimal touchBuffer = gap.GetSize() * 0.15m;
            if (currentPrice >= gap.BottomPrice - touchBuffer && currentPrice <= gap.TopPrice + touchBuffer)
            { activeFvg = gap; break; }
        }

        if (activeFvg is null)
            return null;

        var fvg = activeFvg.Value;
        // Direction follows the gap type.
        bool isBullish = fvg.Type == GapType.Bullish;
        decimal gapSize = fvg.GetSize();

        // Always true, so one of the three checks below must also pass.
        var confirmations = new List<SetupConfirmation>
        {
            new()
            {
                Name = "FVG تازه",
                IsConfirmed = true,
                Description = $"{fvg.Type} | اندازه: {gapSize:N2}"
            }
        };

        // روند
        var structurePoints = TechnicalIndicators.DetectMarketStructure(candles, strength, 0.0m);
        bool alignedOk = false;
        // Fewer than four structure points leave the trend confirmation false.
        if (structurePoints.Count >= 4)
        {
            var stats = TechnicalIndicators.CalculateMarketStructureStatistics(structurePoints);
            alignedOk = isBullish
                ? stats.HigherHighCount + stats.HigherLowCount > stats.LowerHighCount + stats.LowerLowCount
                : stats.LowerHighCount + stats.LowerLowCount > stats.HigherHighCount + stats.HigherLowCount;
        }
        confirmations.Add(new SetupConfirmation
        {
            Name = "ساختار هم‌جهت",
            IsConfirmed = alignedOk,
            Description = alignedOk ? "روند تأیید شده" : "روند ناهم‌جهت"
        });

        var bosList = TechnicalIndicators.DetectBreakOfStructure(candles, strength, 0.0m);
        bool hasAlignedBos = false;
        if (bosList.Count > 0)
        {
            var lastBos = bosList[^1];
            hasAlignedBos = isBullish && lastBos.Type == BOSType.Bullish
                            || !isBullish && lastBos.Type == BOSType.Bearish;
        }
        confirmations.Add(new SetupConfirmation
        {
            Name = "BOS هم‌جهت",
            IsConfirmed = hasAlignedBos,
            Description = hasAlignedBos ? "BOS تأیید شده" : "بدون BOS"
        });

        var pd = TechnicalIndicators.CalculatePremiumDiscount(candles, strength, 0.0m);
        // Same discount/premium rule as the other detectors; a null result counts as false.
        bool inCorrectZone = pd is not null && (isBullish ? currentPrice < pd.Equilibrium : currentPrice > pd.Equilibrium);
        confirmations.Add(new SetupConfirmation
        {
            Name = isBullish ? "Discount Zone" : "Premium Zone",
            IsConfirmed = inCorrectZone,
            Description = pd is not null ? $"EQ: {pd.Equilibrium:N2}" : "داده ناکافی"
        });

        int confCount = confirmations.Count(c => c.IsConfirmed);
        if (confCount < 2)
            return null;

        // سطوح معامله
        decimal gapRange = gapSize;
        decimal suggestedSl, suggestedTp1;
        // TP2 is nullable, and this setup sets it to null in both directions.
        decimal? suggestedTp2;
        if (isBullish)
        {
            // For a bullish setup, the stop sits 20% of the gap size below the gap. TP1 is the
            // last swing high, or the close × 1.03 when there is none.
            suggestedSl = fvg.BottomPrice - gapRange * 0.2m;
            var swingHigh = structurePoints.Where(s => s.Type == SwingType.High).Select(s => s.Price).DefaultIfEmpty(currentPrice * 1.03m).Last();
            suggestedTp1 = swingHigh;
            suggestedTp2 = null;
        }
        else
        {
            // Mirror for bearish setups, defaulting to the close × 0.97.
            suggestedSl = fvg.TopPrice + gapRange * 0.2m;
            var swingLow = structurePoints.Where(s => s.Type == SwingType.Low).Select(s => s.Price).DefaultIfEmpty(currentPrice * 0.97m).Last();
            suggestedTp1 = swingLow;
            suggestedTp2 = null;
        }

        decimal risk = Math.Abs(currentPrice - suggestedSl);
        decimal reward = Math.Abs(suggestedTp1 - currentPrice);
        // Zero risk gives R:R 0, and any value below 1 rejects the setup.
        decimal rr = risk > 0 ? reward / risk : 0;
        if (rr < 1.0m)
            return null;

        // The count is 2 to 4 here, mapping to strength 3 to 5.
        int strength2 = confCount switch { 4 => 5, 3 => 4, 2 => 3, _ => 2 };

        // The search start is one past the first candle whose time is at or after the gap's
        // StartTime. If no candle qualifies, it stays 0.
        int entryIdx = 0;
        for (int i = 0; i < candles.Count; i++)
        {
            if (candles[i].Time >= fvg.StartTime)
            {
                // When that candle is the last one, the start equals Count and FindFormationCandle
                // falls back to the last candle.
                entryIdx = i + 1;
                break;
            }
        }
        // Uses the same 15% buffer as the gap selection above.
        var (entryIdx2, curPrice) = FindFormationCandle(
            candles, entryIdx, fvg.BottomPrice, fvg.TopPrice, fvg.GetSize() * 0.15m);
        var (lastTime, interval) = GetCandleTimingInfo(candles);

        // Summary shows the gap size in place of a confirmation ratio.
        return new TradingSetupSignal
        {
            SetupType = TradingSetupType.FvgRebalance,
            Direction = isBullish ? SetupDirection.Bullish : SetupDirection.Bearish,
            Strength = strength2,
            CurrentPrice = curPrice,
            SuggestedEntry = isBullish ? fvg.TopPrice : fvg.BottomPrice,
            SuggestedStopLoss = suggestedSl,
            SuggestedTakeProfit1 = suggestedTp1,
            SuggestedTakeProfit2 = suggestedTp2,
            RiskRewardRatio = rr,
            DetectedAtUtc = DateTime.UtcNow,
            EntryCandleIndex = entryIdx2,
            EntryCandleTimestamp = candles[entryIdx2].Time,
            LastCandleTimestamp = lastTime,
            CandleIntervalSeconds = interval,
            ConfirmationCount = confCount,
            MaxConfirmations = confirmations.Count,
            Confirmations = confirmations,
            Summary = $"ستاپ FVG: {(isBullish ? "صعودی" : "نزولی")} | گپ {gapSize:N2} | R:R {rr:F1}",
            EntryZoneDescription = $"{fvg.Type} FVG @ {fvg.BottomPrice:N2}-{fvg.TopPrice:N2}"
        };
    }

    #endregion
}
