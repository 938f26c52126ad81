using System;
using System.Collections.Generic;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace App.OptionPayoff;

/// <summary>
/// برچسب‌های جهت استراتژی و نگاشت یک <see cref="OptionStrategyDefinition"/> به برچسب.
/// برچسب از تحلیل P/L در سررسید روی قیمت زیرین می‌آید، نه از نام استراتژی.
/// </summary>
internal static class StrategyClassifier
{
    public const string Up = "صعودی";
    public const string Down = "نزولی";
    public const string Neutral = "خنثی";
    public const string Range = "رنج";
    public const string Volatile = "نوسان شدید";
    public const string StrongUp = "صعودی شدید";
    public const string StrongDown = "نزولی شدید";
    public const string NeutralUp = "خنثی تا صعودی";
    public const string NeutralDown = "خنثی تا نزولی";
    public const string RangeUp = "رنج تا صعودی";
    public const string RangeDown = "رنج تا نزولی";
    public const string HedgedUp = "صعودی با پوشش ریسک";

    /// <summary>
    /// The payoff is sampled on a synthetic chain centred on 100, so labels depend only on leg
    /// shape, never on live prices.
    /// </summary>
    public const double Center = 100d;
    public const double Step = 5d;
    public const int WidthSteps = 2;
    /// <summary>
    /// Far-expiry legs are priced with this fixed remaining time and ModelVol, so a calendar leg
    /// keeps time value at the near expiry.
    /// </summary>
    public const double FarYears = 0.0821917808219178;
    public const double ModelVol = 0.3;

    public const string Explanation = "برچسب از شکل سود و زیان همین استراتژی در سررسید تعیین شده است (نه از نامش): اگر قیمت سهم بالا یا پایین برود، نسبت به ماندن قیمت سر جایش سود می\u200Cکند یا زیان.";

    /// <summary>همهٔ برچسب‌ها، با ترتیب نمایش.</summary>
    public static readonly IReadOnlyList<string> Tags =
    [
        Up, Down, Neutral, Range, Volatile, StrongUp,
        StrongDown, NeutralUp, NeutralDown, RangeUp, RangeDown, HedgedUp
    ];

    /// <summary>برچسب هر نوع استراتژی؛ با بار اول پر می‌شود.</summary>
    private static readonly Dictionary<OptionStrategyKind, string> TagCache = new();
    private static readonly object Gate = new();

    /// <summary>
    /// برچسب از <b>شکل P/L در سررسید</b> تعیین و کش می‌شود؛ هر نوع استراتژی فقط یک بار حل می‌شود.
    /// </summary>
    public static string GetCachedTag(OptionStrategyDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        lock (Gate)
        {
            // The cache is keyed by Kind alone, so two definitions sharing a Kind always get the
            // first one's tag.
            if (TagCache.TryGetValue(definition.Kind, out string? cached)) return cached;
            string tag = Resolve(definition);
            TagCache[definition.Kind] = tag;
            return tag;
        }
    }

    /// <summary>برچسب فارسی → جهت؛ برچسب ناآشنا خنثی است.</summary>
    public static TrendDirection ParseTrend(string? tag) => tag switch
    {
        Up or StrongUp or NeutralUp or RangeUp or HedgedUp => TrendDirection.Up,
        Down or StrongDown or NeutralDown or RangeDown => TrendDirection.Down,
        _ => TrendDirection.Neutral
    };

    /// <summary>جهت یک تعریف استراتژی، از برچسب آن.</summary>
    public static TrendDirection ClassifyStrategy(OptionStrategyDefinition definition)
        => ParseTrend(GetCachedTag(definition));

    /// <summary>
    /// آیا تعریف، فروش خالص اختیار خرید (با احتساب سهم) یا فروش خالص اختیار فروش دارد؟
    /// </summary>
    public static bool IsSkewed(OptionStrategyDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        // This kind always returns false, whatever its legs add up to.
        if (definition.Kind == OptionStrategyKind.CashSecuredPut) return false;
        // A held stock counts as a long call here, so a covered call with equal quantities nets to
        // zero.
        int netCall = definition.Legs.Where(static l => l.Type == OptionType.Call).Sum(static l => Sign(l.Side) * l.QuantityRatio)
            + (definition.Stock is { } s ? Sign(s.Side) * s.QuantityRatio : 0);
        int netPut = definition.Legs.Where(static l => l.Type == OptionType.Put).Sum(static l => -Sign(l.Side) * l.QuantityRatio);
        return netCall < 0 || netPut > 0;
    }

    /// <summary>قیمت‌های اعمال نمونه حول مبنا؛ رتبه‌ها از تعریف یا، در نبود آن، متقارن حول مرکز.</summary>
    public static IReadOnlyList<double> BuildStrikeLadder(OptionStrategyDefinition definition)
    {
        int n = definition.StrikeCount;
        IReadOnlyList<int>? ranks = definition.StrikeRanks;
        // Ranks from the definition are used only when their count matches StrikeCount; otherwise
        // symmetric ranks are generated.
        int[] slots = ranks is not null && ranks.Count == n
            ? ranks.ToArray()
            : Enumerable.Range(0, n).Select(i => CenteredRank(i, n)).ToArray();
        // Adjacent ranks are WidthSteps * Step = 10 apart; ranks -1, 1 give strikes 90 and 110.
        return slots.Select(static r => Center + r * WidthSteps * Step).ToList();
    }

    /// <summary>P/L به ازای قیمت زیرین؛ پاهای سررسید نزدیک با ارزش ذاتی، پاهای دور با بلک‌شولز.</summary>
    public static double ComputePayoff(OptionStrategyDefinition definition, IReadOnlyList<double> strikes, double s)
    {
        double total = 0d;
        foreach (var leg in definition.Legs)
        {
            // StrikeSlot indexes the ladder, so it must be below StrikeCount.
            double strike = strikes[leg.StrikeSlot];
            bool isCall = leg.Type == OptionType.Call;
            double value = leg.ExpirySlot == 0
                ? Math.Max(0d, isCall ? s - strike : strike - s)
                : IranOptionBlackScholes.Price(s, strike, FarYears, ModelVol, isCall, 0d, 0d);
            total += Sign(leg.Side) * leg.QuantityRatio * value;
        }
        if (definition.Stock is { } stock)
            total += Sign(stock.Side) * stock.QuantityRatio * (s - Center);
        return total;
    }

    /// <summary>
    /// تعیین برچسب از P/L حول S₀ (±۴ برابر بزرگ‌ترین فاصلهٔ قیمت اعمال از مرکز) با گام ۰٫۵ و بازهٔ تساوی eps = 1٫25.
    /// شیب دو لبه، وجود سود و زیان در هر سمت و جای بیشینهٔ سود جهت را تعیین می‌کند.
    /// </summary>
    private static string Resolve(OptionStrategyDefinition definition)
    {
        IReadOnlyList<double> strikes = BuildStrikeLadder(definition);
        const double eps = 1.25;
        // The half-width is at least 10, so one-strike strategies still get a 40-point window each
        // side; strikes at 90 and 110 give edge 40, sampling 60 to 140.
        double halfWidth = Math.Max(10d, strikes.Max(static k => Math.Abs(k - Center)));
        double edge = 4d * halfWidth;
        // All P/L is taken relative to the value at Center, so net premium offsets cancel out.
        double f0 = ComputePayoff(definition, strikes, Center);
        double Deviation(double s) => ComputePayoff(definition, strikes, s) - f0;

        var path = new List<(double S, double P)>();
        // The 1e-9 slack keeps the last point, Center + edge, despite floating-point drift from
        // repeated 0.5 steps.
        for (double s = Center - edge; s <= Center + edge + 1e-9; s += 0.5)
            path.Add((s, Deviation(s)));

        var right = path.Where(p => p.S > Center).ToList();
        var left = path.Where(p => p.S < Center).ToList();
        // A curve that never moves more than eps anywhere is Neutral before any slope test.
        if (path.Max(p => p.P) - path.Min(p => p.P) <= eps) return Neutral;

        // شیب لبه‌ها روی یک گام
        double rR = (Deviation(Center + edge) - Deviation(Center + edge - Step)) / Step;
        // Measured so that rising P/L as price falls comes out positive, making both edge slopes
        // read 'profit grows outward'.
        double rL = (Deviation(Center - edge) - Deviation(Center - edge + Step)) / Step;
        bool presenceR = right.Max(p => p.P) > eps, presenceL = left.Max(p => p.P) > eps;
        bool holeR = right.Min(p => p.P) < -eps, holeL = left.Min(p => p.P) < -eps;
        double pR = Deviation(Center + edge), pL = Deviation(Center - edge);

        string tag;
        // The branches run in order: unbounded gain on both edges, then on one edge, then bounded
        // profit reaching the edges, then no profit region at all, and finally the width of the
        // plateau near maximum profit.
        if (rR > 0.05 && rL > 0.05)                             tag = Volatile;
        else if (rR > 0.05)                                     tag = presenceL || holeR ? StrongUp : Up;
        else if (rL > 0.05)                                     tag = presenceR || holeL ? StrongDown : Down;
        else if (presenceR && presenceL && pR > eps && pL > eps) tag = Volatile;
        else if (presenceR && !presenceL && pR > eps)           tag = Up;
        else if (presenceL && !presenceR && pL > eps)           tag = Down;
        else if (!presenceR && !presenceL && !holeR)            tag = NeutralUp;
        else if (!presenceR && !presenceL && !holeL)            tag = NeutralDown;
        else
        {
            // ناحیهٔ نزدیک به بیشینهٔ سود: کدام سمت مرکز پهن‌تر است؟
            double best = path.Max(p => p.P);
            List<double> nearBest = path.Where(p => p.P >= best - eps).Select(p => p.S).ToList();
            double upWidth = nearBest.Max() - Center;
            double downWidth = Center - nearBest.Min();
            // Ranges need at least 5 units more width on one side to lean; e.g. a plateau from 95
            // to 115 gives 15 against 5, so RangeUp.
            tag = upWidth - downWidth >= 5d ? RangeUp : downWidth - upWidth >= 5d ? RangeDown : Range;
        }

        // سهم خریداری‌شده با لبهٔ پایین تخت: صعودی با پوشش ریسک
        if (tag == Up && definition.Stock is { } stock && stock.Side == OrderSide.Buy && Math.Abs(rL) <= 0.05)
            tag = HedgedUp;
        return tag;
    }

    private static int Sign(OrderSide side) => side == OrderSide.Buy ? 1 : -1;

    /// <summary>رتبهٔ متقارن یک خانه حول مرکز؛ برای تعداد زوج، رتبهٔ صفر رد می‌شود.</summary>
    private static int CenteredRank(int slot, int count)
    {
        // Odd counts centre on zero; count 3 gives -1, 0, 1.
        if (count % 2 == 1) return slot - count / 2;
        int half = count / 2;
        // Even counts skip zero; count 4 gives -2, -1, 1, 2, so no strike sits at Center.
        return slot >= half ? slot - half + 1 : slot - half;
    }
}
