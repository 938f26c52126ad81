// Stand-in data: reads stubs/data/lens/candles.csv, the candles the market routes and the kline stream serve.
using System.Collections.Concurrent;
using System.Globalization;

namespace BELVEMEX.StandIn;

public readonly record struct Candle(long Time, decimal Open, decimal High, decimal Low, decimal Close, decimal Volume);

/// <summary>One symbol of the file, its candles in ascending time, StepSeconds apart.</summary>
public sealed record CandleSeries(string Symbol, string Category, decimal TickSize, long StepSeconds, IReadOnlyList<Candle> Candles);

public static class CandleFile
{
    static readonly ConcurrentDictionary<string, IReadOnlyList<CandleSeries>> Loaded = new();

    static string DefaultPath => Path.Combine(StandInApp.DataFolder, "lens", "candles.csv");

    /// <summary>'#' lines are comments, '@symbol,category,tickSize,stepSeconds' starts a series, other lines are time(s),o,h,l,c,v.</summary>
    public static IReadOnlyList<CandleSeries> Load() => Loaded.GetOrAdd(DefaultPath, p =>
    {
        var all = new List<CandleSeries>();
        List<Candle>? rows = null;
        foreach (var line in File.ReadLines(p))
        {
            if (line.Length == 0 || line[0] == '#') continue;
            var f = line.TrimStart('@').Split(',');
            if (line[0] == '@')
            {
                rows = [];
                all.Add(new CandleSeries(f[0], f[1], D(f[2]), long.Parse(f[3], CultureInfo.InvariantCulture), rows));
            }
            else
            {
                rows!.Add(new Candle(long.Parse(f[0], CultureInfo.InvariantCulture), D(f[1]), D(f[2]), D(f[3]), D(f[4]), D(f[5])));
            }
        }
        return all;
    });

    /// <summary>Bucket offset that starts weeks on Monday (1970-01-05, four days after the epoch's Thursday).</summary>
    public const long MondayWeeks = 345600;

    public static CandleSeries? Find(string symbol) => Load().FirstOrDefault(s => s.Symbol == symbol);

    /// <summary>Candles merged into buckets of the given seconds, aligned to multiples of it since the epoch plus offset.</summary>
    public static List<Candle> Aggregate(IReadOnlyList<Candle> candles, long seconds, long offset = 0)
    {
        var result = new List<Candle>();
        foreach (var c in candles)
        {
            var bucket = c.Time - (c.Time - offset) % seconds;
            if (result.Count > 0 && result[^1].Time == bucket)
            {
                var b = result[^1];
                result[^1] = b with { High = Math.Max(b.High, c.High), Low = Math.Min(b.Low, c.Low), Close = c.Close, Volume = b.Volume + c.Volume };
            }
            else
            {
                result.Add(c with { Time = bucket });
            }
        }
        return result;
    }

    static decimal D(string text) => decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
}
