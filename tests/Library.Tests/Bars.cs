using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // IndicatorRegistry is a plain static dictionary

namespace Library.Tests;

/// <summary>Candles the tests build: hourly from Monday 2024-01-01 00:00 UTC.</summary>
static class Bars
{
    public const long T0 = 1704067200, H = 3600;

    /// <summary>Appends one candle per mid price, stepping by 1 between the waypoints: body ±0.5, wicks ±1,
    /// bullish unless the mid fell. Steps of 1 leave no fair value gap.</summary>
    public static List<CandleDto> Walk(this List<CandleDto> cs, params decimal[] w)
    {
        decimal? prev = cs.Count == 0 ? null : (cs[^1].High + cs[^1].Low) / 2;
        void Put(decimal m)
        {
            bool up = prev is null || m >= prev;
            cs.Add(new CandleDto(T0 + cs.Count * H, up ? m - 0.5m : m + 0.5m, m + 1, m - 1, up ? m + 0.5m : m - 0.5m, 10));
            prev = m;
        }
        Put(w[0]);
        for (int i = 1; i < w.Length; i++)
            for (var m = w[i - 1]; m != w[i];) Put(m += Math.Sign(w[i] - w[i - 1]));
        return cs;
    }

    public static List<CandleDto> Mids(params decimal[] w) => new List<CandleDto>().Walk(w);

    /// <summary>Appends candles given as open, high, low, close groups.</summary>
    public static List<CandleDto> Add(this List<CandleDto> cs, params decimal[] ohlc)
    {
        for (int k = 0; k < ohlc.Length; k += 4)
            cs.Add(new CandleDto(T0 + cs.Count * H, ohlc[k], ohlc[k + 1], ohlc[k + 2], ohlc[k + 3], 10));
        return cs;
    }

    /// <summary>Price mirrored around an axis: up becomes down.</summary>
    public static List<CandleDto> Mirror(this IEnumerable<CandleDto> cs, decimal axis)
        => cs.Select(c => new CandleDto(c.Time, axis - c.Open, axis - c.Low, axis - c.High, axis - c.Close, c.Volume)).ToList();

    /// <summary>Higher highs and higher lows: swing highs 105, 107, 109, 111 and lows 101, 103, 105.</summary>
    public static List<CandleDto> Up => Mids(100, 104, 102, 106, 104, 108, 106, 110, 108);

    /// <summary>Up trend, then a lower low at 102 and a close below it.</summary>
    public static List<CandleDto> Reversal => Mids(100, 104, 102, 106, 104, 108, 106, 110, 103, 107, 99, 101);

    /// <summary>Up trend; a bullish outside bar (19), a bullish gap 108–109 above it, a high at 115 and a
    /// pull-back whose last close (108.6) sits inside the gap.</summary>
    public static List<CandleDto> Ict => Mids(100, 104, 102, 106, 104, 108, 106).Add(
        105.5m, 108, 104.8m, 107.8m, 107.8m, 111, 106.9m, 110.8m, 110.8m, 112.5m, 109, 112, 112, 114, 111.5m, 113.8m,
        113.8m, 115, 113, 114.5m, 114.5m, 114.6m, 111, 111.5m, 111.5m, 111.8m, 109.5m, 110, 110, 110.2m, 108.3m, 108.6m);

    /// <summary>Down trend into 109 (index 56, low of the previous day 111 at 54), a bullish displacement with a
    /// gap 110.8–112.9, a return into it (59) and a close above that candle's high (60).</summary>
    public static List<CandleDto> Liquidity => Mids(130, 120, 126, 116, 122, 112, 118, 110).Add(
        109.6m, 110.8m, 109.2m, 110.4m, 110.4m, 113.2m, 110.3m, 113, 113, 116.3m, 112.9m, 116,
        116, 116.2m, 112.5m, 113.5m, 113.5m, 117.3m, 113.2m, 117);
}

/// <summary>Serves fixed candles per symbol, as the Lens fetcher would; an unknown symbol throws.</summary>
sealed class FixedFetcher(Dictionary<string, List<CandleDto>> data) : IMarketDataFetcher
{
    public Task<IReadOnlyList<CandleDto>> GetRecentCandlesAsync(string symbol, KlineInterval interval, int count, CancellationToken ct = default)
        => data.TryGetValue(symbol, out var c) ? Task.FromResult<IReadOnlyList<CandleDto>>(c.TakeLast(count).ToList())
            : throw new InvalidOperationException("unknown " + symbol);
    public Task<IReadOnlyList<CandleDto>> GetHistoricalDataAsync(string s, KlineInterval i, DateTime a, DateTime b, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<CandleDto?> GetLatestCandleAsync(string s, KlineInterval i, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<bool> IsSymbolValidAsync(string s, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<IReadOnlyList<string>> GetAllSymbolsAsync(CancellationToken ct = default) => throw new NotSupportedException();
}
