namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;


/// <summary>
/// THE shared calculation chokepoint for the ICT overlay family. Every renderer calls one
/// of these with its own parameters, so no second algorithm lives anywhere; each recipe
/// delegates to <see cref="TechnicalIndicators"/>.
/// </summary>
public static class IctOverlayRecipes
{
    /// <summary>Minimum candle count for the fair-value-gap detector window.</summary>
    public const int MinimumCandlesForGaps = 3;

    /// <summary>Curated slice size for the timeframe-order-block overlay.</summary>
    public const int MinimumCandlesForTimeframeOrderBlocks = 20;

    /// <summary>Curated request size for the trendline overlay's fetch.</summary>
    public const int TrendCandleCount = 200;

    /// <summary>Curated request size for the MSS overlay's fetch.</summary>
    public const int MinimumCandlesForShifts = 2;

    /// <summary>Curated request size for the Premium/Discount overlay's fetch.</summary>
    public const int MinimumCandlesForPremiumDiscount = 11;

    /// <summary>Candles needed to confirm a swing of the given strength.</summary>
    public static int MinimumCandlesForSwings(int strength) => 2 * strength + 1;

    /// <summary>Candles needed to detect a break of the given strength.</summary>
    public static int MinimumCandlesForBreaks(int strength) => 2 * strength + 3;

    /// <summary>Candles needed to detect an order block of the given strength.</summary>
    public static int MinimumCandlesForOrderBlocks(int strength) => 2 * strength + 5;

    /// <summary>
    /// The boolean flag is passed as true unconditionally; callers cannot switch it off through
    /// this recipe.
    /// </summary>
    public static List<GapDto> FairValueGaps(IReadOnlyList<CandleDto> candles)
        => TechnicalIndicators.FindFairValueGapsWithMitigationStatus(candles, true);

    /// <summary>
    /// Callers should size their slice with MinimumCandlesForSwings(strength), e.g. strength 2
    /// needs 5 candles.
    /// </summary>
    public static List<MarketStructurePoint> MarketStructure(IReadOnlyList<CandleDto> candles, int strength, decimal deviationPercent)
        => TechnicalIndicators.DetectMarketStructure(candles, strength, deviationPercent);

    public static List<TrendlineDto> Trendlines(IReadOnlyList<CandleDto> candles, int strength, int recentPointCount, decimal deviationPercent)
        => TechnicalIndicators.DetectTrendlines(candles, strength, recentPointCount, deviationPercent);

    /// <summary>
    /// Needs MinimumCandlesForBreaks(strength) candles, e.g. strength 2 needs 7.
    /// </summary>
    public static List<BreakOfStructureDto> BreaksOfStructure(IReadOnlyList<CandleDto> candles, int strength, decimal deviationPercent)
        => TechnicalIndicators.DetectBreakOfStructure(candles, strength, deviationPercent);

    public static List<ChangeOfCharacterDto> ChangesOfCharacter(IReadOnlyList<CandleDto> candles, int strength, decimal deviationPercent)
        => TechnicalIndicators.DetectCHOCH(candles, strength, deviationPercent);

    /// <summary>
    /// The fifth detector argument is fixed to true here; the other filters come from the visual
    /// settings.
    /// </summary>
    public static List<OrderBlockDto> OrderBlocks(IReadOnlyList<CandleDto> candles, int strength, OrderBlockVisualSettings settings, decimal deviationPercent)
        => TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
            candles,
            strength,
            settings.RequireFreshFVG,
            settings.RequireBOS,
            true,
            settings.RequireColorPolarity,
            settings.ConsumptionType,
            deviationPercent);

    /// <summary>The UTC open times of the first and last chart candle.</summary>
    public static (DateTime, DateTime) FetchRange(IReadOnlyList<CandleDto> chartCandles)
        => (DateTimeOffset.FromUnixTimeSeconds(chartCandles.First().Time).UtcDateTime,
            DateTimeOffset.FromUnixTimeSeconds(chartCandles.Last().Time).UtcDateTime);

    /// <summary>
    /// Unlike OrderBlocks, every optional filter except the fixed true flag is off; only
    /// consumption type and strength vary. Needs MinimumCandlesForOrderBlocks(strength) candles,
    /// e.g. strength 3 needs 11.
    /// </summary>
    public static List<OrderBlockDto> TimeframeOrderBlocks(IReadOnlyList<CandleDto> candles, int strength, OrderBlockConsumptionType consumptionType, bool onlyUnmitigated, decimal deviationPercent)
    {
        var blocks = TechnicalIndicators.DetectOrderBlocksWithMitigationStatus(
            candles, strength, false, false, true, false, consumptionType, deviationPercent);
        // With onlyUnmitigated false, the detector's list is returned as is, not copied.
        if (!onlyUnmitigated)
            return blocks;
        // Filtering makes a new list, so the detector's own list is left unchanged.
        return blocks.Where(ob => !ob.IsMitigated).ToList();
    }

    /// <summary>The intervals analysed by the multi-timeframe trend, one from each weight tier.</summary>
    public static IReadOnlyList<KlineInterval> TrendTimeframes { get; } =
        [KlineInterval.OneHour, KlineInterval.FourHours, KlineInterval.OneDay];

    /// <summary>
    /// Each interval's candles are keyed by interval; the strength applies to every timeframe
    /// alike.
    /// </summary>
    public static MultiTimeframeTrendResult MultiTimeframeTrend(IDictionary<KlineInterval, IReadOnlyList<CandleDto>> candlesByInterval, int strength)
        => TechnicalIndicators.AnalyzeMultiTimeframeTrend(candlesByInterval, strength);

    /// <summary>
    /// The interval is passed as whole seconds, e.g. one hour becomes 3600.
    /// </summary>
    public static List<MssDto> MarketStructureShifts(IReadOnlyList<CandleDto> candles, KlineInterval interval, MssVisualSettings settings)
        => TechnicalIndicators.DetectMarketStructureShifts(
            candles,
            (long)interval.ToTimeSpan().TotalSeconds,
            settings.BullishColor,
            settings.BearishColor);

    public static PremiumDiscountResult PremiumDiscount(IReadOnlyList<CandleDto> candles, int strength, decimal deviationPercent)
        => TechnicalIndicators.CalculatePremiumDiscount(candles, strength, deviationPercent);
}
