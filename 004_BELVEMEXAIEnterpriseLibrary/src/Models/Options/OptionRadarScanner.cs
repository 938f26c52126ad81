using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// رادار استراتژی‌های اختیار معامله: برای هر سررسید و هر انتخاب، ترکیب‌های اعتصاب نزدیک قیمت فعلی را می‌سازد.
/// <para>
/// فقط ساختارهای قابل اجرا که همهٔ ضلع‌هایشان دفتر دارند و زیانشان محدود است نگه داشته می‌شوند، و
/// نقدشونده‌ترین‌ها نشان داده می‌شوند.
/// </para>
/// </summary>
public static class OptionRadarScanner
{
    /// <summary>تعداد ساختارهایی که نشان داده می‌شود.</summary>
    public const int TopCount = 4;

    /// <summary>تعداد نزدیک‌ترین اعتصاب‌ها به قیمت فعلی که با هم ترکیب می‌شوند.</summary>
    public const int StrikeWindow = 12;

    /// <summary>سقف تعداد ارزیابی‌ها برای جلوگیری از انفجار ترکیب.</summary>
    public const int MaxEvaluations = 60_000;

    /// <summary>میانگین حجم ۲۴ ساعتهٔ ضلع‌ها؛ بدون ضلع صفر است.</summary>
    public static decimal LiquidityScore(IReadOnlyList<OptionStrategyLeg> legs)
    {
        // The score is an average, not a total, so structures with more legs do not rank higher
        // just because of their leg count. Example: volumes of 100 and 300 give a score of 200.
        return legs.Count == 0 ? 0m : legs.Sum(l => l.Volume24h) / legs.Count;
    }

    public static RadarResult Scan(
        IReadOnlyList<RadarPick> picks,
        string underlying,
        IReadOnlyList<OptionInstrumentDto> chain,
        IReadOnlyDictionary<DateOnly, IReadOnlyList<OptionTickerDto>> tickersByExpiry,
        decimal underlyingPrice,
        decimal quantity,
        DateOnly today,
        CancellationToken cancellationToken = default,
        OptionStockQuote? stockQuote = null)
    {
        // An empty pick list means there is no market view, and that case gets its own explanatory
        // message instead of the generic reason.
        if (picks.Count == 0)
        {
            return new RadarResult(
                [],
                0,
                0,
                "تا تکمیل تحلیل پیشنهاد معامله‌ای نیست: برای «دیدگاه مشخصی ندارم» استراتژی پیشنهاد نمی‌شود.");
        }
        if (underlyingPrice <= 0)
        {
            return new RadarResult([], 0, 0, "قیمت دارایی پایه معلوم نیست؛ رادار چیزی نمی‌سازد.");
        }

        var found = new List<RadarCandidate>();
        var evaluations = 0;

        foreach (var (expiry, tickers) in tickersByExpiry.OrderBy(static kv => kv.Key))
        {
            // Days-to-expiry counts whole calendar days, so tomorrow's expiry gives 1.
            var dte = expiry.DayNumber - today.DayNumber;
            if (dte < 1)
                continue; // سررسید امروز یا گذشته کنار گذاشته می‌شود.

            // Instruments without an AnalysisSymbol are dropped here, so the expiry and strike
            // reads after this point only see symbols that exist.
            var slice = chain.Where(c => c.AnalysisSymbol is not null && c.AnalysisSymbol.ExpiryDate == expiry).ToList();
            var expiryStrikes = slice.Select(c => c.AnalysisSymbol.Strike).Distinct().Order().ToList();
            if (expiryStrikes.Count == 0)
                continue;
            // فقط نزدیک‌ترین اعتصاب‌ها به قیمت فعلی، نه همهٔ اعتصاب‌های سررسید.
            var strikes = expiryStrikes.OrderBy(s => Math.Abs(s - underlyingPrice)).Take(StrikeWindow).Order().ToList();

            foreach (var pick in picks)
            {
                if (OptionRadarAdvisor.Never.Contains(pick.Kind))
                    continue;
                var definition = OptionStrategyCatalog.Find(pick.Kind);
                if (definition is null || !definition.IsSingleExpiry)
                    continue;

                // ساختار تک‌اعتصابی روی همهٔ اعتصاب‌های سررسید و بقیه روی بازهٔ نزدیک قیمت ترکیب می‌شوند.
                var combos = definition.StrikeCount == 1 ? Increasing(expiryStrikes, 1) : Increasing(strikes, definition.StrikeCount);
                foreach (var combo in combos)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The cap is shared by every expiry and every pick. Once it is reached, each
                    // remaining loop stops after a single check, and the evaluations count can
                    // finish above MaxEvaluations.
                    if (++evaluations > MaxEvaluations)
                        break;

                    var candidate = Evaluate(definition, pick, underlying, expiry, combo, slice, tickers, underlyingPrice, quantity, dte, stockQuote);
                    if (candidate is not null)
                        found.Add(candidate);
                }
            }
        }

        // Combinations with the same kind, expiry and strike set are merged into one. The first
        // one found wins, and because expiries are visited in ascending order, that is the
        // earliest instance.
        var shown = found
            .GroupBy(static c => (c.Pick.Kind, c.Scan.Plan.Expiries[0], Signature: string.Join("/", c.Scan.Plan.Strikes)))
            .Select(static g => g.First())
            .OrderByDescending(static c => c.LiquidityScore)
            .ThenBy(static c => c.Scan.WorstSpreadPercent)
            .ThenBy(static c => c.Pick.IsFirstChoice ? 0 : 1)
            .ThenBy(c => Math.Abs(c.Scan.Plan.Strikes.Average() - underlyingPrice))
            .ThenBy(static c => c.Scan.DaysToExpiry)
            .Take(TopCount)
            .ToList();

        // وقتی ساختاری نشان داده نمی‌شود، علت هم برگردانده می‌شود.
        var reason = shown.Count > 0 ? null
            : found.Count == 0 && evaluations > 0 ? "روی زنجیرهٔ فعلی هیچ نسخهٔ قابل اجرایی از این استراتژی‌ها نیست: پایه‌ای بدون عرضه و تقاضای دوطرفه است."
            : "زنجیرهٔ این دارایی برای این استراتژی‌ها قراردادی ندارد.";
        return new RadarResult(shown, evaluations, found.Count, reason);
    }

    /// <summary>
    /// یک ترکیب اعتصاب را در یک سررسید می‌سازد و اگر قابل اجرا و با زیان محدود بود، نامزد رادار برمی‌گرداند.
    /// </summary>
    private static RadarCandidate? Evaluate(
        OptionStrategyDefinition definition,
        RadarPick pick,
        string underlying,
        DateOnly expiry,
        decimal[] strikes,
        IReadOnlyList<OptionInstrumentDto> slice,
        IReadOnlyList<OptionTickerDto> tickers,
        decimal spot,
        decimal quantity,
        int dte,
        OptionStockQuote? stockQuote)
    {
        var plan = OptionStrategyPlanBuilder.Build(
            definition,
            underlying,
            [expiry],
            strikes,
            quantity,
            slice,
            tickers,
            spot,
            OptionExecutionPricing.Crossable,
            stockQuote);

        // Crossable pricing is used so the plan's prices are ones that can actually be filled.
        // Legs without a book are rejected, even when the plan reports itself as executable.
        if (!plan.IsExecutable || plan.Legs.Any(static l => !l.HasBook))
            return null; // ساختاری که ضلعی بی‌دفتر دارد در رادار نشان داده نمی‌شود.

        var metrics = OptionStrategyMath.Compute(plan);
        // MaxLoss must be a positive number, which excludes null, so unlimited-loss structures are
        // dropped. MaxProfit must also be positive before dividing by MaxLoss below.
        if (metrics.MaxLoss is not (> 0) || metrics.MaxProfit <= 0)
            return null;

        var candidate = new OptionScanCandidate
        {
            Plan = plan,
            Metrics = metrics,
            ReturnOnRisk = metrics.MaxProfit is { } maxProfit ? maxProfit / metrics.MaxLoss.Value : 0m,
            WorstSpreadPercent = plan.Legs.Max(static l => l.SpreadPercent),
            WorstOpenInterest = plan.Legs.Min(static l => l.OpenInterest),
            DaysToExpiry = dte
        };

        return new RadarCandidate
        {
            Scan = candidate,
            LiquidityScore = LiquidityScore(plan.Legs),
            Pick = pick,
            // پوت فروشی نقد پشتیبان به اندازهٔ قیمت اعمال ضرب در تعداد لازم دارد.
            CashCollateral = definition.Kind == OptionStrategyKind.ShortPut ? strikes[0] * quantity : null
        };
    }

    private static IEnumerable<decimal[]> Increasing(IReadOnlyList<decimal> pool, int count)
    {
        if (count <= 0 || count > pool.Count)
            yield break;

        // The indices are always strictly increasing, so each combination is listed once and in
        // ascending strike order. Example: a pool of 4 and a count of 2 gives (0,1), (0,2), (0,3),
        // (1,2), (1,3), (2,3).
        var index = Enumerable.Range(0, count).ToArray();
        while (true)
        {
            yield return index.Select(i => pool[i]).ToArray();
            var axis = count - 1;
            // The slot at position axis can rise no higher than pool.Count - count + axis, because
            // every later slot still needs a larger index. Step left until a slot can still be
            // increased.
            while (axis >= 0 && index[axis] == pool.Count - count + axis)
                axis--;
            if (axis < 0)
                yield break;
            index[axis]++;
            // Every slot after the one that was raised starts again just above its left neighbour.
            // That gives the smallest next combination in lexicographic order.
            for (var filled = axis + 1; filled < count; filled++)
                index[filled] = index[filled - 1] + 1;
        }
    }
}

/// <summary>قالب ضلع دارایی پایه در یک استراتژی: جهت معامله و نسبت تعداد سهم به تعداد قرارداد.</summary>
public sealed record OptionStrategyStockTemplate(OrderSide Side, int QuantityRatio = 1);

/// <summary>قیمت فعلی دارایی پایه، قابل اجرا بودن آن و مبنای قیمت.</summary>
public sealed record OptionStockQuote(decimal Price, bool IsExecutable, string Basis);

/// <summary>
/// ضلع دارایی پایه یک ساختار: جهت، تعداد سهم و قیمت ورود، با سود و زیان و دلتای آن.
/// </summary>
public sealed record OptionStockLeg
{
    public required OrderSide Side { get; init; }

    public required decimal Shares { get; init; }

    public required decimal Price { get; init; }

    public bool IsExecutablePrice { get; init; }

    /// <summary>مبنای قیمت ضلع.</summary>
    public string PriceBasis { get; init; } = "";

    public string Underlying { get; init; } = "";

    public int Sign => Side is OrderSide.Buy ? 1 : -1;

    public bool HasPrice => Price > 0m;

    public decimal SignedEntryCost => Sign * Price * Shares;

    /// <summary>
    /// The payoff is measured against the entry price. A short leg gains when spot falls below
    /// Price.
    /// </summary>
    public decimal PayoffAt(decimal spot) => Sign * (spot - Price) * Shares;

    public decimal ValueAt(decimal spot) => Sign * spot * Shares;

    /// <summary>دلتای ضلع سهم: تعداد سهم با علامت جهت.</summary>
    public decimal Delta => Sign * Shares;

    public static OptionStockLeg? From(OptionStrategyStockTemplate template, OptionStockQuote? quote, decimal quantity, string underlying)
    {
        ArgumentNullException.ThrowIfNull(template);
        // A missing price, a price that is not positive, or a quantity that is not positive
        // produces no stock leg, instead of a leg worth zero.
        if (quote is null || quote.Price <= 0m || quantity <= 0m)
            return null;

        return new OptionStockLeg
        {
            Side = template.Side,
            Shares = quantity * template.QuantityRatio,
            Price = quote.Price,
            IsExecutablePrice = quote.IsExecutable,
            PriceBasis = quote.Basis,
            Underlying = underlying
        };
    }
}
