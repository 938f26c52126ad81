/*
 * Three indicator blocks turn structure detections from TechnicalIndicators into IndicatorResult
 * values: one sums up swing points as a trend, one reports the newest market structure shift, and
 * one counts break-of-structure events by direction. Each reads optional values from the
 * parameters dictionary, hands detection to one TechnicalIndicators method, and returns IsValid =
 * false when too little is found. Otherwise it fills Fields, PriceLevels keyed "Key.Name" and a
 * short Description. None of them keep state between calls, so each Evaluate stands alone.
 */
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

/// <summary>
/// Market Structure indicator block - detects HH/HL/LH/LL swing points.
/// </summary>
public class MarketStructureIndicatorBlock : IIndicatorBlock
{
    public string Key => "MarketStructure";
    public string DisplayName => "Market Structure";
    public string Category => "Structure";

    public IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null)
    {
        // The pattern match only accepts a boxed int; a long, double or string stored under
        // "swingStrength" falls back to 5 without error.
        int swingStrength = parameters?.GetValueOrDefault("swingStrength") is int s ? s : 5;

        var points = TechnicalIndicators.DetectMarketStructure(candles, swingStrength);

        // Fewer than two swing points gives nothing to compare, so the block reports itself
        // invalid.
        if (points.Count < 2)
            return new IndicatorResult { IsValid = false };

        var highs = points.Where(p => p.Type == SwingType.High).ToList();
        // Every point whose type is not High lands in lows, so any other SwingType value is
        // treated as a low.
        var lows = points.Where(p => p.Type != SwingType.High).ToList();

        // When all points fall on one side, the level for the empty side is reported as 0 in both
        // Fields and PriceLevels.
        decimal lastHigh = highs.Count > 0 ? highs[^1].Price : 0;
        decimal lastLow = lows.Count > 0 ? lows[^1].Price : 0;

        string trend = "Ranging";
        // With fewer than two highs or fewer than two lows no rise can be counted, and the trend
        // stays "Ranging".
        if (highs.Count >= 2 && lows.Count >= 2)
        {
            int higherHighs = 0, higherLows = 0;
            // Both counters count rises.
            for (int i = 1; i < highs.Count; i++)
                if (highs[i].Price > highs[i - 1].Price) higherHighs++;
            for (int i = 1; i < lows.Count; i++)
                if (lows[i].Price > lows[i - 1].Price) higherLows++;

            // A strict majority of the comparisons is needed. Example: with 5 highs there are 4
            // comparisons, so 3 or more rises count as bullish. Any result between the two thresholds
            // stays "Ranging".
            if (higherHighs * 2 > highs.Count - 1 && higherLows * 2 > lows.Count - 1)
                trend = "Bullish";
            else if (higherHighs * 2 < highs.Count - 1 && higherLows * 2 < lows.Count - 1)
                trend = "Bearish";
        }

        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Trend"] = trend,
                ["LastHigh"] = lastHigh,
                ["LastLow"] = lastLow,
                ["PointCount"] = points.Count,
                ["HighCount"] = highs.Count,
                ["LowCount"] = lows.Count
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                [$"MarketStructure.LastHigh"] = lastHigh,
                [$"MarketStructure.LastLow"] = lastLow
            },
            Description = $"Structure: {trend} (H:{lastHigh:N2} L:{lastLow:N2})"
        };
    }
}

/// <summary>
/// Market Structure Shift indicator block.
/// </summary>
public class MssIndicatorBlock : IIndicatorBlock
{
    public string Key => "MSS";
    public string DisplayName => "Market Structure Shift";
    public string Category => "Structure";

    public IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null)
    {
        // The interval is chosen in three steps: 60 by default, then the gap between the first two
        // candle Time values, then a positive "intervalSeconds" parameter, which overrides both.
        // Example: Times 1000 and 1300 give 300 unless a parameter is set.
        long intervalSeconds = 60; // Default: 1 minute
        
        // Try to determine interval from candle timestamps
        if (candles.Count >= 2)
        {
            // Only the first gap is measured; a zero or negative gap from equal or out-of-order
            // timestamps keeps the default.
            long timeDiff = candles[1].Time - candles[0].Time;
            if (timeDiff > 0)
                intervalSeconds = timeDiff;
        }
        
        object? intervalParam = parameters?.GetValueOrDefault("intervalSeconds");
        // The parameter counts only when boxed as long; an int such as 300 is ignored and the
        // value taken from the candles stays.
        if (intervalParam is long sec && sec > 0)
            intervalSeconds = sec;

        var shifts = TechnicalIndicators.DetectMarketStructureShifts(candles, intervalSeconds: intervalSeconds);

        if (shifts.Count == 0)
            return new IndicatorResult { IsValid = false };

        // The last entry of the shift list is the one reported; Count still covers every shift
        // found.
        var latest = shifts[^1];
        bool isBullish = latest.Type == Models.MssType.Bullish;

        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Direction"] = isBullish ? "Bullish" : "Bearish",
                ["High"] = latest.HighPrice,
                ["Low"] = latest.LowPrice,
                ["Count"] = shifts.Count
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                [$"MSS.High"] = latest.HighPrice,
                [$"MSS.Low"] = latest.LowPrice
            },
            Description = $"MSS: {(isBullish ? "Bullish" : "Bearish")} ({shifts.Count} shifts)"
        };
    }
}

/// <summary>
/// Multi-Timeframe Trend indicator block - detects trend alignment via BOS counts.
/// </summary>
public class MultiTimeframeTrendIndicatorBlock : IIndicatorBlock
{
    public string Key => "MTFTrend";
    public string DisplayName => "Multi-Timeframe Trend";
    public string Category => "MTF";

    public IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null)
    {
        int swingStrength = parameters?.GetValueOrDefault("swingStrength") is int s ? s : 5;

        var bos = TechnicalIndicators.DetectBreakOfStructure(candles, swingStrength);

        if (bos.Count == 0)
            return new IndicatorResult { IsValid = false };

        int bullishBos = 0, bearishBos = 0;
        // Every event whose type is not Bullish is counted as bearish.
        foreach (var b in bos)
        {
            if (b.Type == BOSType.Bullish) bullishBos++;
            else bearishBos++;
        }

        // Equal counts give "Mixed", e.g. 3 bullish and 3 bearish; any difference, even 4 to 3,
        // sets Alignment to "Aligned".
        string direction = bullishBos > bearishBos ? "Bullish" :
                           bearishBos > bullishBos ? "Bearish" : "Mixed";

        return new IndicatorResult
        {
            IsValid = true,
            Fields = new Dictionary<string, object>
            {
                ["Direction"] = direction,
                ["BullishBOS"] = bullishBos,
                ["BearishBOS"] = bearishBos,
                ["TotalBOS"] = bos.Count,
                ["Alignment"] = bullishBos == bearishBos ? "Mixed" : "Aligned"
            },
            PriceLevels = new Dictionary<string, decimal>
            {
                [$"MTFTrend.LastBOSLevel"] = bos[^1].Price
            },
            Description = $"MTF Trend: {direction} (Bull:{bullishBos} Bear:{bearishBos})"
        };
    }
}
