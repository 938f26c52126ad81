/*
 * Merges runs of consecutive finer candles into coarser candles aligned to multiples of the target
 * interval. Each merged candle keeps the first open, the last close, the highest high, the lowest
 * low and the summed volume. The two helpers say which interval is built from which, and which
 * intervals need this merging.
 */
using System;
using System.Collections.Generic;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;
public static class CandleAggregator
{
    public static IReadOnlyList<CandleDto> ResampleCandles(
        IReadOnlyList<CandleDto> finerCandles,
        KlineInterval targetInterval)
    {
        if (finerCandles == null || finerCandles.Count == 0)
            return Array.Empty<CandleDto>();

        var targetSec = (long)targetInterval.ToTimeSpan().TotalSeconds;
        // An interval length of zero or less gives no bucket size, so the input list is returned
        // unmerged.
        if (targetSec <= 0)
            return finerCandles;

        var result = new List<CandleDto>();
        int i = 0;
        while (i < finerCandles.Count)
        {
            // The bucket start rounds down to a multiple of targetSec. With 600 and a time of
            // 1234, the bucket starts at 1200 and later candles join it while their time is below
            // 1800. Only consecutive candles merge, so the input should be in ascending time
            // order.
            var bucketTime = finerCandles[i].Time - (finerCandles[i].Time % targetSec);
            var open = finerCandles[i].Open;
            var high = finerCandles[i].High;
            var low = finerCandles[i].Low;
            var close = finerCandles[i].Close;
            var vol = finerCandles[i].Volume;

            i++;
            while (i < finerCandles.Count && finerCandles[i].Time < bucketTime + targetSec)
            {
                var c = finerCandles[i];
                if (c.High > high) high = c.High;
                if (c.Low < low) low = c.Low;
                close = c.Close;
                vol += c.Volume;
                i++;
            }

            result.Add(new CandleDto(bucketTime, open, high, low, close, vol));
        }

        return result;
    }

    /// <summary>
    /// Ten-minute candles are resampled from five-minute ones, and every other interval is its own
    /// base.
    /// </summary>
    public static KlineInterval BaseIntervalFor(KlineInterval interval)
    {
        return interval switch
        {
            KlineInterval.TenMinutes => KlineInterval.FiveMinutes,
            _ => interval
        };
    }

    public static bool IsAggregated(KlineInterval interval)
    {
        return interval == KlineInterval.TenMinutes;
    }
}
