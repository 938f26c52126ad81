using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public static class OptionStrategyPlanBuilder
{
    /// <summary>
    /// یک <see cref="OptionStrategyPlan"/> از یک ساختار و انتخاب کاربر می‌سازد.
    /// </summary>
    /// <param name="expiries">سررسیدها به ترتیب نزدیک→دور؛ ایندکس هر پا = اسلات سررسید تعریف.</param>
    /// <param name="strikes">استرایک‌ها به ترتیب پایین→بالا؛ ایندکس هر پا = اسلات استرایک تعریف.</param>
    /// <param name="quantity">حجم ساختار؛ حجم هر پا = این مقدار × نسبت حجم همان پا.</param>
    /// <param name="chain">زنجیرهٔ قراردادهای موجود روی صرافی.</param>
    /// <param name="tickers">قیمت‌های زندهٔ همان نمادها؛ Bid/Ask/Mark، یونانی و IV از همین‌ها می‌آیند.</param>
    /// <param name="underlyingPrice">قیمت پایه در لحظهٔ فراخوانی؛ داخل طرح می‌نشیند.</param>
    /// <param name="pricing">مبنای قیمت‌گذاریِ اجرایی هر پا.</param>
    /// <param name="stockQuote">قیمت سهم پایه، برای ساختارهایی که پای سهم دارند.</param>
    public static OptionStrategyPlan Build(OptionStrategyDefinition definition, string underlying, IReadOnlyList<DateOnly> expiries, IReadOnlyList<decimal> strikes, decimal quantity, IEnumerable<OptionInstrumentDto> chain, IEnumerable<OptionTickerDto> tickers, decimal underlyingPrice = 0m, OptionExecutionPricing pricing = OptionExecutionPricing.Crossable, OptionStockQuote stockQuote = null)
    {
        ArgumentNullException.ThrowIfNull(definition);
        expiries ??= [];
        strikes ??= [];
        var problems = new List<string>();
        if (expiries.Count != definition.ExpiryCount)
            problems.Add($"این ساختار {definition.ExpiryCount} سررسید می‌خواهد، {expiries.Count} داده شد.");
        if (strikes.Count != definition.StrikeCount)
            problems.Add($"این ساختار {definition.StrikeCount} استرایک می‌خواهد، {strikes.Count} داده شد.");
        if (quantity <= 0)
            problems.Add("حجم ساختار باید بزرگ‌تر از صفر باشد.");
        // Stops at the first out-of-order pair, so only one strike problem is reported; equal
        // neighbours count as an error because two slots may not share a strike.
        for (var i = 1; i < strikes.Count; i++)
            if (strikes[i] <= strikes[i - 1])
            {
                problems.Add("استرایک‌ها باید از پایین به بالا و بدون تکرار باشند " +
                             $"({OptionSymbol.FormatStrike(strikes[i - 1])} ≥ {OptionSymbol.FormatStrike(strikes[i])}).");
                break;
            }
        for (var i = 1; i < expiries.Count; i++)
            if (expiries[i] <= expiries[i - 1])
            {
                problems.Add("سررسیدها باید از نزدیک به دور و بدون تکرار باشند.");
                break;
            }
        // Every input check runs before returning, so one call reports all shape errors together;
        // returning here keeps the slot indexing below in range, since it assumes exactly
        // ExpiryCount expiries and StrikeCount strikes.
        if (problems.Count > 0)
            return Empty(definition, underlying, underlyingPrice, quantity, strikes, expiries, pricing,
                            problems);

        // قراردادهایی که نماد تحلیلی دارند.
        var listed = (chain ?? Enumerable.Empty<OptionInstrumentDto>())
                        .Where(c => c.AnalysisSymbol != null)
                        .ToList();
        // Duplicate ticker symbols, compared case-insensitively, keep the first quote seen;
        // ToDictionary would otherwise throw on the duplicate key.
        var tickerBySymbol = (tickers ?? Enumerable.Empty<OptionTickerDto>())
                        .GroupBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        var legs = new List<OptionStrategyLeg>(definition.LegCount);
        foreach (var template in definition.Legs)
        {
            // Slots come from the definition; the count checks above guarantee these indexes
            // exist.
            var strike = strikes[template.StrikeSlot];
            var expiry = expiries[template.ExpirySlot];
            var wantCall = template.Type == OptionType.Call;
            var instrument = listed.FirstOrDefault(c =>
                c.AnalysisSymbol!.ExpiryDate == expiry &&
                c.AnalysisSymbol.Strike == strike &&
                c.AnalysisSymbol.IsCall == wantCall);
            if (instrument is null)
            {
                problems.Add($"قرارداد {(wantCall ? "کال" : "پوت")} با استرایک " +
                             $"{OptionSymbol.FormatStrike(strike)} در سررسید " +
                             $"{OptionSymbol.ToExpDate(expiry)} در زنجیره نیست.");
                // A missing contract adds a problem and drops that leg, so the returned plan can
                // have fewer legs than the definition.
                continue;
            }
            tickerBySymbol.TryGetValue(instrument.Symbol, out var ticker);
            var bid = ticker?.Bid1Price ?? 0m;
            var ask = ticker?.Ask1Price ?? 0m;
            var mark = ticker?.MarkPrice ?? 0m;
            var qty = quantity * template.QuantityRatio;
            if (instrument.QtyStep > 0)
                qty = Math.Floor(qty / instrument.QtyStep) * instrument.QtyStep; // به پایین گام می‌خورد
            var premium = ResolvePremium(pricing, template.Side, bid, ask, mark);
            // The mid premium is always computed, whatever pricing was chosen, so the chosen price
            // can be compared against the mid.
            var midPremium = ResolvePremium(OptionExecutionPricing.Mid, template.Side, bid, ask, mark);
            // ResolvePremium falls back to mark, so zero here means bid, ask and mark were all
            // missing for the side that was needed.
            if (premium <= 0)
                problems.Add($"برای {instrument.Symbol} قیمت قابل اجرا موجود نیست (bid/ask/mark همه صفر).");
            // A leg with no ticker is not reported here; its greeks and IV simply stay zero.
            if (ticker is not null && (ticker.GreeksMissing || ticker.IvMissing))
                problems.Add($"یونانی یا IV پای {instrument.Symbol} از صرافی نرسیده است؛ ریسک ساختار معلوم نیست.");
            if (qty <= 0)
                problems.Add($"حجم پای {instrument.Symbol} پس از گرد به گام قرارداد صفر شد — حجم ساختار را بالا ببرید.");
            else if (instrument.MinOrderQty > 0 && qty < instrument.MinOrderQty)
                problems.Add($"حجم پای {instrument.Symbol} برابر {qty.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)} " +
                             $"از حداقل لات {instrument.MinOrderQty.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)} کمتر است.");
            legs.Add(new OptionStrategyLeg
            {
                Symbol = instrument.Symbol,
                Side = template.Side,
                Type = template.Type,
                Strike = strike,
                Expiry = expiry,
                Quantity = qty,
                Premium = premium,
                MidPremium = midPremium,
                Underlying = instrument.AnalysisSymbol!.Underlying,
                SettleCoin = instrument.AnalysisSymbol.SettleCoin,
                Mark = mark,
                Bid = bid,
                Ask = ask,
                Delta = ticker?.Delta ?? 0m,
                Gamma = ticker?.Gamma ?? 0m,
                Vega = ticker?.Vega ?? 0m,
                Theta = ticker?.Theta ?? 0m,
                MarkIv = ticker?.MarkIv ?? 0m,
                OpenInterest = ticker?.OpenInterest ?? 0m,
                Volume24h = ticker?.Volume24h ?? 0m,
                QuoteSourceUtc = ticker?.ObservedAtUtc,
                DeliveryFeeRate = instrument.DeliveryFeeRate,
                MinOrderQty = instrument.MinOrderQty,
                QtyStep = instrument.QtyStep,
                TickSize = instrument.TickSize,
            });
        }
        // همهٔ پاها باید یک ارز تسویه داشته باشند.
        var coins = legs.Select(l => l.SettleCoin).Distinct().Where(s => s.Length > 0).ToList();
        // Empty settle coins are dropped before counting, so a leg without a coin never causes a
        // mismatch.
        if (coins.Count > 1)
            problems.Add("پاهای این ساختار ارز تسویهٔ متفاوت دارند (" + string.Join("/", coins) +
                         ") — همه باید یکی باشند.");

        OptionStockLeg stock = null;
        if (definition.Stock is { } stockTemplate)
        {
            // A null stock leg is reported as a problem, and the plan is still returned without
            // it.
            stock = OptionStockLeg.From(stockTemplate, stockQuote, quantity, underlying);
            if (stock is null)
                problems.Add("قیمت سهم پایه در دسترس نیست؛ استراتژی با پایهٔ سهم بدون قیمت سهم ساخته نمی‌شود.");
        }

        return new OptionStrategyPlan
        {
            Definition = definition,
            Underlying = underlying,
            UnderlyingPrice = underlyingPrice,
            Quantity = quantity,
            Legs = legs,
            Strikes = strikes,
            Expiries = expiries,
            Pricing = pricing,
            Problems = problems,
            Stock = stock,
        };
    }

    /// <summary>مبنای قیمت را به قیمت عملی هر پا در همان لحظه تبدیل می‌کند.</summary>
    public static decimal ResolvePremium(OptionExecutionPricing pricing, OrderSide side,
        decimal bid, decimal ask, decimal mark) =>
        pricing switch
        {
            OptionExecutionPricing.Mid => bid > 0 && ask > 0 ? (bid + ask) / 2m : mark,
            OptionExecutionPricing.Mark => mark,
            // سمت بد: پای خرید قیمت فروشنده، پای فروش قیمت خریدار.
            _ => side == OrderSide.Buy ? (ask > 0 ? ask : mark) : (bid > 0 ? bid : mark),
        };

    /// <summary>
    /// Used only when input shape fails; Stock stays unset and Legs is empty.
    /// </summary>
    private static OptionStrategyPlan Empty(OptionStrategyDefinition definition, string underlying,
        decimal underlyingPrice, decimal quantity, IReadOnlyList<decimal> strikes,
        IReadOnlyList<DateOnly> expiries, OptionExecutionPricing pricing, IReadOnlyList<string> problems) =>
        new()
        {
            Definition = definition,
            Underlying = underlying,
            UnderlyingPrice = underlyingPrice,
            Quantity = quantity,
            Legs = [],
            Strikes = strikes,
            Expiries = expiries,
            Pricing = pricing,
            Problems = problems,
        };

    /// <summary>
    /// استرایک‌های ساختار را روی استرایک‌های موجود، حول نزدیک‌ترین استرایک به <paramref name="centerStrike"/>
    /// و با فاصلهٔ <paramref name="widthSteps"/> پله پیشنهاد می‌دهد.
    /// </summary>
    public static IReadOnlyList<decimal> SuggestStrikes(OptionStrategyDefinition definition,
        IEnumerable<decimal> availableStrikes, decimal centerStrike, int widthSteps = 2, bool keepApart = false)
    {
        ArgumentNullException.ThrowIfNull(definition);
        // Duplicates are removed and the ladder is sorted, so strike indexes are unique and
        // ascending.
        var ladder = (availableStrikes ?? Enumerable.Empty<decimal>()).Distinct().OrderBy(s => s).ToList();
        if (ladder.Count == 0) return [];
        if (widthSteps < 1) widthSteps = 1;

        // Ties keep the lower index, because only a strictly closer strike replaces the current
        // one; e.g. ladder 100,110 with center 105 picks 100.
        var centerIdx = 0;
        for (var i = 1; i < ladder.Count; i++)
            if (Math.Abs(ladder[i] - centerStrike) < Math.Abs(ladder[centerIdx] - centerStrike)) centerIdx = i;

        var slotCount = definition.StrikeCount;
        // Custom ranks are used only when there is exactly one rank per slot; otherwise symmetric
        // default ranks apply.
        var ranks = definition.StrikeRanks is { Count: var n } && n == slotCount
            ? definition.StrikeRanks.ToArray()
            : Enumerable.Range(0, slotCount).Select(i => RankOf(i, slotCount)).ToArray();
        // When custom ranks exist but the count does not match, the default ranks were used above,
        // yet their reach is still measured with the rank-based overload.
        var feasible = definition.StrikeRanks is { Count: > 0 } && ranks.Length > 0
            ? FeasibleWidth(ranks, centerIdx, ladder.Count)
            : FeasibleWidth(slotCount, centerIdx, ladder.Count);
        // Width is only ever narrowed to what fits; when even one step does not fit (feasible 0),
        // the requested width stays and clamping below pulls the outer legs to the chain ends.
        if (feasible >= 1) widthSteps = Math.Min(widthSteps, feasible);
        var offsets = new int[slotCount];
        for (var i = 0; i < slotCount; i++) offsets[i] = ranks[i] * widthSteps;

        // هر پا روی استرایک موجود می‌نشیند و به دو سر زنجیره محدود می‌شود.
        var strikes = new List<decimal>(slotCount);
        foreach (var offset in offsets)
        {
            // Clamping can put several slots on the same edge strike; keepApart handles that case.
            var idx = Math.Clamp(centerIdx + offset, 0, ladder.Count - 1);
            strikes.Add(ladder[idx]);
        }
        // اگر پاهایی روی هم افتادند و جدا ماندنشان خواسته شده، رده‌ها روی استرایک‌های پشت‌سرهم چیده می‌شوند.
        if (keepApart && strikes.Distinct().Count() < ranks.Distinct().Count())
            return KeptApart(ranks, ladder, centerIdx) ?? strikes;
        return strikes;
    }

    /// <summary>
    /// هر ردهٔ متمایز را روی یک استرایک پشت‌سرهمِ موجود می‌نشاند؛ اگر استرایک کافی نباشد null می‌دهد.
    /// </summary>
    static IReadOnlyList<decimal> KeptApart(int[] ranks, List<decimal> ladder, int centerIdx)
    {
        var order = ranks.Distinct().OrderBy(r => r).ToList();
        if (order.Count > ladder.Count) return null;
        // The block of consecutive strikes is placed so that the rank closest to zero sits on the
        // center strike, then shifted to stay inside the ladder; e.g. ranks -1,0,1 with center 0
        // start at index 0.
        var start = Math.Clamp(centerIdx - order.IndexOf(order.OrderBy(Math.Abs).First()),
            0, ladder.Count - order.Count);
        // Slots with equal ranks share a strike, and distinct ranks land on neighbouring strikes.
        return ranks.Select(r => ladder[start + order.IndexOf(r)]).ToList();
    }

    /// <summary>ردهٔ هر اسلات: فرد → تقارن دقیق حول وسط؛ زوج → بدون پای وسط، رده‌ها ±۱.</summary>
    internal static int RankOf(int slot, int slotCount)
    {
        if (slotCount % 2 == 1) return slot - slotCount / 2; // ...،-1،0،+1،...
        var mid = slotCount / 2;
        // With an even count no slot sits at zero, e.g. slotCount 4 gives -2,-1,+1,+2.
        return slot >= mid ? slot - mid + 1 : slot - mid;    // چهار-پا: -2،-1،+1،+2
    }

    /// <summary>بیشترین پله‌ای که همهٔ رده‌ها با آن، از مرکز مشخص، داخل زنجیره می‌مانند.</summary>
    internal static int FeasibleWidth(IReadOnlyList<int> ranks, int centerIndex, int ladderCount)
    {
        var maxDown = Math.Max(0, -ranks.Min());
        var maxUp = Math.Max(0, ranks.Max());
        // Integer division rounds down, e.g. center 5 with maxDown 2 gives 2 steps; a side with no
        // rank in that direction sets no limit.
        var byDown = maxDown == 0 ? int.MaxValue : centerIndex / maxDown;
        var byUp = maxUp == 0 ? int.MaxValue : (ladderCount - 1 - centerIndex) / maxUp;
        return Math.Min(byDown, byUp);
    }

    /// <summary>همان حساب برای رده‌های پیش‌فرض <see cref="RankOf"/>.</summary>
    internal static int FeasibleWidth(int slotCount, int centerIndex, int ladderCount)
    {
        if (slotCount <= 1) return int.MaxValue;
        // Slot 0 carries the largest absolute rank for both odd and even counts.
        var maxBand = Math.Abs(RankOf(0, slotCount));     // لبه‌های کناری
        // Default ranks are symmetric, so the nearer chain end sets the limit.
        var halfReach = Math.Min(centerIndex, ladderCount - 1 - centerIndex); // مرکز تا کنارهٔ ردیف
        return maxBand == 0 ? int.MaxValue : halfReach / maxBand;
    }
}
