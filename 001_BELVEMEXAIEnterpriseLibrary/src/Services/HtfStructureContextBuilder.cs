/*
 * Builds a higher-timeframe structure snapshot for a symbol from its candles, or only from the
 * candles up to a cutoff time. Build fills in more as the data grows. With no candles it returns
 * zeros, and below 15 candles it returns only the last close and time. From 15 candles it adds
 * swing and structure-shift points, and from 200 it adds the 200-period EMA and a trend side.
 * Times may be given in seconds or milliseconds and are read as seconds.
 */
using System;
using System.Collections.Generic;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;
public static class HtfStructureContextBuilder
{
    public const int MinCandlesRequired = 15;

    public const int Ema200Period = 200;
    public static HtfStructureContext Build(IReadOnlyList<CandleDto> htfCandles, KlineInterval timeframe, string symbol, int swingStrength = 5)
    {
        ArgumentNullException.ThrowIfNull(htfCandles);
        ArgumentException.ThrowIfNullOrWhiteSpace(symbol);
        if (htfCandles.Count == 0)
        {
            return new HtfStructureContext
            {
                Timeframe = timeframe,
                Symbol = symbol,
                BuiltAtUnixSec = 0,
                CandleCount = 0,
                LastClosePrice = 0m
            };
        }

        var last = htfCandles[^1];
        var builtAt = NormalizeToUnixSeconds(last.Time);
        if (htfCandles.Count < MinCandlesRequired)
        {
            return new HtfStructureContext
            {
                Timeframe = timeframe,
                Symbol = symbol,
                BuiltAtUnixSec = builtAt,
                CandleCount = htfCandles.Count,
                LastClosePrice = last.Close
            };
        }

        var swings = TechnicalIndicators.DetectMarketStructure(htfCandles, swingStrength);
        // The interval's numeric value is taken as minutes, so a value of 15 gives 900 seconds.
        var timeframeSeconds = (int)timeframe * 60L;
        var mss = TechnicalIndicators.DetectMarketStructureShifts(htfCandles, timeframeSeconds);

        decimal? ema200 = null;
        SetupDirection? trend = null;
        if (htfCandles.Count >= Ema200Period)
        {
            ema200 = TechnicalIndicators.CalculateEma(htfCandles, Ema200Period);
            // A close equal to the EMA counts as Short.
            if (ema200 is decimal em)
                trend = last.Close > em ? SetupDirection.Long : SetupDirection.Short;
        }

        return new HtfStructureContext
        {
            Timeframe = timeframe,
            Symbol = symbol,
            BuiltAtUnixSec = builtAt,
            CandleCount = htfCandles.Count,
            LastClosePrice = last.Close,
            SwingPoints = swings,
            MssPoints = mss,
            Ema200 = ema200,
            TrendDirection = trend
        };
    }

    public static HtfStructureContext BuildUpTo(IReadOnlyList<CandleDto> htfCandles, long cutoffUnixSec, KlineInterval timeframe, string symbol, int swingStrength = 5)
    {
        ArgumentNullException.ThrowIfNull(htfCandles);
        // A cutoff with more than ten digits is taken as milliseconds, the same rule
        // NormalizeToUnixSeconds applies to candle times.
        if (cutoffUnixSec > 9_999_999_999L)
            cutoffUnixSec /= 1000;

        var slice = new List<CandleDto>(htfCandles.Count);
        foreach (var c in htfCandles)
        {
            var u = NormalizeToUnixSeconds(c.Time);
            // The loop stops at the first candle past the cutoff, so the input must be in
            // ascending time order for the slice to hold every earlier candle.
            if (u > cutoffUnixSec) break;
            slice.Add(c);
        }

        return Build(slice, timeframe, symbol, swingStrength);
    }

    /// <summary>
    /// For example, 1700000000000 becomes 1700000000, while 1700000000 passes unchanged.
    /// </summary>
    private static long NormalizeToUnixSeconds(long time)
        => time > 9_999_999_999L ? time / 1000 : time;
}
