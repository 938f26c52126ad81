/*
 * Classifies trend from candle swing points on one timeframe and can confirm it on a second.
 * EvaluateSingle gets pivots from TechnicalIndicators.DetectMarketStructure, keeps the last
 * strength highs and lows, and compares the first and last price of each run. Evaluate runs this
 * for the input timeframe and, when given, the confirming one, and returns Range unless both
 * agree. Strength per timeframe comes from BacktestParameters overrides, then a default table,
 * then 5.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
namespace BELVEMEX.AI.Enterprise.Library.Services;
public sealed record ZigZagTimeframeResult(
KlineInterval Timeframe,
int Strength,
ZigZagTrend Direction,
IReadOnlyList<MarketStructurePoint> RecentHighs,
IReadOnlyList<MarketStructurePoint> RecentLows,
string Reasoning)
{
/// <summary>
/// Merges highs and lows into one list ordered by Time; a new list is built on every access.
/// </summary>
public IReadOnlyList<MarketStructurePoint> AllPivots
{
    get
    {
        var all = new List<MarketStructurePoint>(RecentHighs.Count + RecentLows.Count);
        all.AddRange(RecentHighs);
        all.AddRange(RecentLows);
        all.Sort((a, b) => a.Time.CompareTo(b.Time));
        return all;
    }
}
}
public sealed record ZigZagTrendResult(
ZigZagTrend Direction,
ZigZagTimeframeResult InpTf,
ZigZagTimeframeResult? ConTf,
bool IsConfirmed,
string Reasoning)
{
/// <summary>
/// Range, or any other value, maps to null, meaning no trade direction.
/// </summary>
public SetupDirection? ToSetupDirection() => Direction switch
{
ZigZagTrend.Up => SetupDirection.Long,
ZigZagTrend.Down => SetupDirection.Short,
_ => null,
};
}
public static class ZigZagTrendService
{
public static readonly IReadOnlyDictionary<KlineInterval, int>
DefaultStrengthByTimeframe
= new Dictionary<KlineInterval, int>
{
[KlineInterval.ThreeMinutes] = 5,
[KlineInterval.FiveMinutes] = 5,
[KlineInterval.FifteenMinutes] = 5,
[KlineInterval.ThirtyMinutes] = 5,
[KlineInterval.OneHour] = 4,
[KlineInterval.FourHours] = 3,
[KlineInterval.OneDay] = 3,
[KlineInterval.OneWeek] = 4,
};
/// <summary>
/// Timeframes absent from the table get strength 5.
/// </summary>
public static int GetDefaultStrength(KlineInterval timeframe)
    => DefaultStrengthByTimeframe.TryGetValue(timeframe, out var s)
        ? s
        : 5;
public static ZigZagTimeframeResult EvaluateSingle(
    IReadOnlyList<CandleDto> candles,
    KlineInterval timeframe,
    int strength)
{
    ArgumentNullException.ThrowIfNull(candles);
    // Strength below 2 is raised to 2, and the raised value is what the result reports.
    if (strength < 2) strength = 2;
    // At least 2*strength+1 candles are required, e.g. 11 for strength 5; fewer returns Range with
    // empty pivot lists.
    var required = 2 * strength + 1;
    if (candles.Count < required)
    {
        return new ZigZagTimeframeResult(
            timeframe, strength, ZigZagTrend.Range,
            Array.Empty<MarketStructurePoint>(),
            Array.Empty<MarketStructurePoint>(),
            $"داده ناکافی (موجود {candles.Count}، نیاز >= {required})");
    }
    var pivots = TechnicalIndicators.DetectMarketStructure(
        candles, strength, 0m);
    var highs = new List<MarketStructurePoint>();
    var lows = new List<MarketStructurePoint>();
    foreach (var p in pivots)
    {
        if (p.Type == SwingType.High) highs.Add(p);
        else if (p.Type == SwingType.Low) lows.Add(p);
    }
    // Strength also sets how many highs and lows are compared, so each type needs at least
    // strength pivots; otherwise Range is returned with every pivot found.
    if (highs.Count < strength || lows.Count < strength)
    {
        return new ZigZagTimeframeResult(
            timeframe, strength, ZigZagTrend.Range,
            highs, lows,
            $"نقاط ناکافی (Highs={highs.Count}, Lows={lows.Count}؛ نیاز >= {strength} از هر نوع)");
    }
    var recentHighs = highs.GetRange(highs.Count - strength, strength);
    var recentLows = lows.GetRange(lows.Count - strength, strength);
    var highFirst = recentHighs[0].Price;
    var highLast = recentHighs[^1].Price;
    var lowFirst = recentLows[0].Price;
    var lowLast = recentLows[^1].Price;
    // Only the first and last of each run are compared, so swings in between do not affect
    // direction; equal prices set neither flag and show as →.
    bool highsHH = highLast > highFirst;
    bool highsLH = highLast < highFirst;
    bool lowsHL = lowLast > lowFirst;
    bool lowsLL = lowLast < lowFirst;
    string highsTrend = highsHH ? "↑" : highsLH ? "↓" : "→";
    string lowsTrend = lowsHL ? "↑" : lowsLL ? "↓" : "→";
    string detail =
        $"سقف {highFirst:N0}{highsTrend}{highLast:N0} | " +
        $"کف {lowFirst:N0}{lowsTrend}{lowLast:N0} [{strength} سوینگ]";
    ZigZagTrend direction;
    string reasoning;
    // Up needs higher highs and higher lows, Down needs lower highs and lower lows; e.g. highs 100
    // to 110 with lows 90 to 85 gives Range.
    if (highsHH && lowsHL)
    {
        direction = ZigZagTrend.Up;
        reasoning = $"صعودی (جهتِ خالص): {detail}";
    }
    else if (highsLH && lowsLL)
    {
        direction = ZigZagTrend.Down;
        reasoning = $"نزولی (جهتِ خالص): {detail}";
    }
    else
    {
        direction = ZigZagTrend.Range;
        reasoning = $"رنج: سقف و کف هم‌جهت نیستند — {detail}";
    }
    return new ZigZagTimeframeResult(
        timeframe, strength, direction,
        recentHighs, recentLows, reasoning);
}
public static ZigZagTrendResult Evaluate(
    IReadOnlyList<CandleDto> inpTfCandles,
    KlineInterval inpTimeframe,
    int inpStrength,
    IReadOnlyList<CandleDto>? conTfCandles = null,
    KlineInterval? conTimeframe = null,
    int conStrength = 5)
{
    var inp = EvaluateSingle(inpTfCandles, inpTimeframe, inpStrength);
    // With no confirming timeframe, the input result stands alone and counts as confirmed whenever
    // it is not Range.
    if (conTfCandles is null || conTimeframe is null)
    {
        return new ZigZagTrendResult(
            inp.Direction, inp, null,
            IsConfirmed: inp.Direction != ZigZagTrend.Range,
            Reasoning: $"InpTF[{inpTimeframe}] {inp.Direction}: {inp.Reasoning}");
    }
    var con = EvaluateSingle(conTfCandles, conTimeframe.Value, conStrength);
    // Range on either timeframe, or Up against Down, yields Range and unconfirmed; only a matching
    // Up or Down is confirmed.
    if (inp.Direction == ZigZagTrend.Range || con.Direction == ZigZagTrend.Range)
    {
        return new ZigZagTrendResult(
            ZigZagTrend.Range,
            inp, con,
            IsConfirmed: false,
            Reasoning: $"عدم تأیید: InpTF={inp.Direction}, ConTF={con.Direction}");
    }
    if (inp.Direction != con.Direction)
    {
        return new ZigZagTrendResult(
            ZigZagTrend.Range,
            inp, con,
            IsConfirmed: false,
            Reasoning: $"عدم همسویی: InpTF={inp.Direction}, ConTF={con.Direction}");
    }
    return new ZigZagTrendResult(
        inp.Direction,
        inp, con,
        IsConfirmed: true,
        Reasoning: $"تأیید شد: هر دو {inp.Direction} (InpTF[{inpTimeframe}]+ConTF[{conTimeframe}])");
}
/// <summary>
/// Per-timeframe overrides in the parameters take priority over the default table, for the input
/// and confirming timeframes alike.
/// </summary>
public static int ResolveInpStrength(Models.BacktestParameters p)
    => p.ZigZagInpTfStrength.TryGetValue(p.Timeframe, out var s)
        ? s
        : GetDefaultStrength(p.Timeframe);
public static int ResolveConStrength(Models.BacktestParameters p, KlineInterval conTf)
    => p.ZigZagConTfStrength.TryGetValue(conTf, out var s)
        ? s
        : GetDefaultStrength(conTf);
}
