/*
 * Scans an option chain for multi-leg trades. Validated criteria choose which expiries are
 * scanned. Each expiry's instruments and tickers are merged into a strike-sorted ladder, and a
 * per-family enumerator yields ascending strike arrays from it. Evaluate prices each array into a
 * plan and runs it through a fixed sequence of filters; the first filter that fails adds one to a
 * shared reason counter and drops the combination. Survivors are ranked by a sort chosen from
 * range mode, target mode or the requested order, then cut to the result limit, and Reorder and
 * ExplainEmpty work on an existing result without rescanning.
 */
using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// <para>
/// ردیابِ استراتژی — برای هر سررسیدِ مجاز، همهٔ ترکیب‌هایِ استرایکِ خانواده‌هایِ انتخاب‌شده را می‌سازد
/// و هر ترکیب را با فیلترهایِ نقدشوندگی، زیانِ بیشینه، بازده به ریسک، هزینهٔ عبور از اسپرد، احتمالِ سود،
/// قیمتِ هدف یا بازهٔ قیمت و بودجه می‌سنجد؛ ترکیب‌هایِ پذیرفته را رتبه‌بندی و علتِ ردها را شمارش می‌کند.
/// </para>
/// <para>
/// هندسهٔ هر ترکیب از <see cref="OptionStrategyCatalog"/> می‌آید.
/// </para>
/// <para>
/// ایستا و بی‌حالت: ورودی‌ها را می‌گیرد و نتیجه را برمی‌گرداند.
/// </para>
/// </summary>
public static class OptionStrategyScanner
{
    /// <summary>
    /// یک پلهٔ نردبانِ استرایک: استرایک، دلتایِ کال، دلتایِ پوت، و این‌که هر دو قرارداد موجودند.
    /// </summary>
    private readonly record struct LadderStep(decimal Strike, decimal CallDelta, decimal PutDelta, bool HasBoth);

    /// <summary>
    /// همهٔ ترکیب‌هایِ خانواده‌هایِ انتخاب‌شده را روی سررسیدهایِ مجاز می‌سازد، می‌سنجد و رتبه‌بندی می‌کند.
    /// </summary>
    public static OptionScanResult Scan(string underlying, IReadOnlyList<OptionInstrumentDto> chain, IReadOnlyDictionary<DateOnly, IReadOnlyList<OptionTickerDto>> tickersByExpiry, decimal underlyingPrice, OptionScanCriteria criteria, DateOnly today, CancellationToken cancellationToken = default)
    {
        // Only criteria throws on null; a null or empty chain or a null ticker map returns the
        // empty result below instead.
        ArgumentNullException.ThrowIfNull(criteria);

        if (chain is null || chain.Count == 0 || tickersByExpiry is null)
        {
            return OptionScanResult.Empty;
        }

        // A custom target must carry a positive price here, because Evaluate passes it through
        // unchanged.
        if (criteria.TargetMode is OptionScanTargetMode.Custom && (criteria.TargetPrice is null || criteria.TargetPrice <= 0))
        {
            throw new ArgumentException($"قیمت هدف سفارشی باید عددی بزرگ\u200Cتر از صفر باشد، «{criteria.TargetPrice}» است.", nameof(criteria));
        }

        // A budget, when set, must be positive; a null budget turns the budget filter off
        // entirely.
        if (criteria.MaxBudgetUsd is { } budget && budget <= 0)
        {
            throw new ArgumentException($"حداکثر بودجه باید عددی بزرگ\u200Cتر از صفر باشد، «{criteria.MaxBudgetUsd}» است.", nameof(criteria));
        }

        // Budget consumption includes entry fees, so a budget without a fee policy is refused once
        // up front instead of failing on every combination.
        if (criteria.MaxBudgetUsd is not null && criteria.FeePolicy is null)
        {
            throw new ArgumentException("بودجه با کارمزد تعریف شده ولی سیاست کارمزد غایب است — اول نرخ کارمزد واقعی حساب را بگیرید.", nameof(criteria));
        }

        if (criteria.Range is { } range)
        {
            // Example: a floor of 90 with a ceiling of 110 passes, while a floor equal to the
            // ceiling or a floor of 0 throws.
            if (range.Floor <= 0 || range.Ceiling <= range.Floor)
            {
                throw new ArgumentException($"سقف بازه باید از کف بزرگ\u200Cتر و هر دو بزرگ\u200Cتر از صفر باشند (کف «{range.Floor}»، سقف «{range.Ceiling}»).", nameof(criteria));
            }

            // In range mode Days replaces the min/max days-to-expiry window, so it must allow at
            // least one day ahead.
            if (range.Days < 1)
            {
                throw new ArgumentException($"تعداد روزهای بازه باید دست\u200Cکم ۱ باشد، «{range.Days}» است.", nameof(criteria));
            }

            // Range and target each force their own sort and filters, so the two are mutually
            // exclusive.
            if (criteria.TargetEnabled)
            {
                throw new ArgumentException("بازهٔ قیمت و قیمت هدف با هم پذیرفته نیستند؛ یکی را خاموش کنید.", nameof(criteria));
            }
        }

        // Rejection reasons are keyed by their display text and shared with Evaluate, which
        // increments one key per dropped combination; this same dictionary ends up in the result.
        var reasons = new Dictionary<string, int>(StringComparer.Ordinal);
        var candidates = new List<OptionScanCandidate>();
        var evaluated = 0;
        // Set once the evaluation budget is exhausted; it stops the combination, family and expiry
        // loops in turn.
        var hitCap = false;

        // Each distinct unsupported family adds one rejection, so listing the same unsupported
        // kind twice still counts once; a null family list is treated as empty.
        foreach (var unsupported in (criteria.Families ?? []).Distinct().Where(k => !OptionScanCriteria.CanScan(k)))
        {
            Count(reasons, "خانوادهٔ پشتیبانی\u200Cنشده");
        }

        var families = (criteria.Families ?? [])
            .Distinct().Where(OptionScanCriteria.CanScan).ToList();
        // With no scannable family nothing can be built, but the result still carries any
        // unsupported-family counts.
        if (families.Count == 0)
        {
            return EmptyWith(reasons);
        }

        // Expiries are visited earliest first, so when the evaluation cap is hit the nearer
        // expiries have already been covered.
        foreach (var expiry in tickersByExpiry.Keys.OrderBy(e => e))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Days to expiry counts calendar days, so an expiry seven days after today gives 7. In
            // range mode only 1 through Days is allowed, so a same-day expiry is always skipped
            // there; otherwise the inclusive MinDaysToExpiry to MaxDaysToExpiry window applies.
            var dte = expiry.DayNumber - today.DayNumber;
            if (criteria.Range is { } span
                ? dte < 1 || dte > span.Days
                : dte < criteria.MinDaysToExpiry || dte > criteria.MaxDaysToExpiry)
            {
                Count(reasons, "سررسید بیرون بازه");
                continue;
            }

            var tickers = tickersByExpiry[expiry];
            // An expiry with a null or empty ticker list is skipped without adding a rejection
            // reason, as are the empty slice and the short ladder below.
            if (tickers is null || tickers.Count == 0)
            {
                continue;
            }

            // Instruments without an AnalysisSymbol are excluded here, and BuildLadder relies on
            // that when it dereferences the symbol.
            var slice = chain.Where(c => c.AnalysisSymbol is not null && c.AnalysisSymbol.ExpiryDate == expiry).ToList();
            if (slice.Count == 0)
            {
                continue;
            }

            var ladder = BuildLadder(slice, tickers);

            // Every family needs at least two distinct strikes, so a one-strike ladder cannot
            // yield a combination.
            if (ladder.Count < 2)
            {
                continue;
            }

            // Only strikes whose call ticker reports a nonzero delta enter this map; it is built
            // once per expiry and handed to the metrics of every candidate at that expiry.
            var callDeltas = ladder.Where(r => r.CallDelta != 0)
                .ToDictionary(r => r.Strike, r => r.CallDelta);

            foreach (var kind in families)
            {
                foreach (var picked in Enumerate(kind, ladder, criteria))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The counter is raised before the cap test, so the combination that trips the
                    // cap is counted in Evaluated but never priced: with MaxEvaluations at 500,
                    // the 501st combination sets the flag and Evaluated reports 501.
                    if (++evaluated > criteria.MaxEvaluations)
                    {
                        hitCap = true;
                        // Breaking here leaves the enumerator mid-sequence; the two checks below
                        // carry the stop out through the family and expiry loops.
                        break;
                    }

                    var candidate = Evaluate(kind, underlying, expiry, picked, slice, tickers, underlyingPrice, criteria, callDeltas, dte, reasons);
                    if (candidate is not null)
                    {
                        candidates.Add(candidate);
                    }
                }

                if (hitCap)
                {
                    break;
                }
            }

            if (hitCap)
            {
                break;
            }
        }

        // Range mode outranks target mode, which outranks the caller's SortBy; the validation at
        // the top of this method keeps range and target from both being on.
        var sort = criteria.RangeEnabled ? OptionScanSort.RangeResult
            : criteria.TargetEnabled ? OptionScanSort.ProfitAtTarget
            : criteria.SortBy;
        var ranked = Sort(candidates, sort).ToList();
        // Truncation happens after ranking, so the best MaxResults candidates are kept, while
        // Passed below still counts every accepted candidate.
        var truncated = ranked.Count > criteria.MaxResults;
        return new OptionScanResult
        {
            Candidates = truncated ? ranked.Take(criteria.MaxResults).ToList() : ranked,
            Evaluated = evaluated,
            Passed = candidates.Count,
            Truncated = truncated,
            HitEvaluationCap = hitCap,
            RejectionReasons = reasons,
        };
    }

    /// <summary>
    /// Merges one expiry's instruments with their tickers into a ladder sorted ascending by strike,
    /// one step per distinct strike; a side's delta is reported as 0 when its ticker is missing.
    /// </summary>
    private static IReadOnlyList<LadderStep> BuildLadder(IReadOnlyList<OptionInstrumentDto> slice, IReadOnlyList<OptionTickerDto> tickers)
    {
        // Ticker symbols are matched case-insensitively, and when a symbol appears more than once
        // the first ticker wins.
        var tickerBySymbol = tickers
            .GroupBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        var by_strike = new SortedDictionary<decimal, (OptionTickerDto? Call, OptionTickerDto? Put)>();
        foreach (var inst in slice)
        {
            // The null-forgiving operator relies on Scan having filtered out instruments with no
            // AnalysisSymbol.
            var sym = inst.AnalysisSymbol!;
            // A missing ticker leaves tk null, so the instrument still occupies its strike but
            // contributes no delta and does not count toward HasBoth.
            tickerBySymbol.TryGetValue(inst.Symbol, out var tk);
            by_strike.TryGetValue(sym.Strike, out var pair);

            // A new strike starts from the default pair with both sides null, and the with
            // expression replaces only this instrument's side, so a second instrument on the same
            // strike and side overwrites the first.
            pair = sym.IsCall ? pair with { Call = tk } : pair with { Put = tk };
            by_strike[sym.Strike] = pair;
        }

        return by_strike.Select(kv => new LadderStep(
            Strike: kv.Key,
            CallDelta: kv.Value.Call?.Delta ?? 0,
            PutDelta: kv.Value.Put?.Delta ?? 0,
            HasBoth: kv.Value.Call is not null && kv.Value.Put is not null)).ToList();
    }

    /// <summary>
    /// Tests the absolute delta against an inclusive band, so call and put deltas are compared
    /// alike; a zero delta, which BuildLadder uses for a missing ticker, never passes. Example: a
    /// put delta of -0.25 with a band of 0.20 to 0.30 passes.
    /// </summary>
    private static bool InBand(decimal delta, decimal min, decimal max)
    {
        var abs = Math.Abs(delta);
        return abs > 0 && abs >= min && abs <= max;
    }

    /// <summary>
    /// Decides whether a ladder step may anchor a combination. Without a price range the delta band
    /// decides. With a range, delta and band are ignored and the strike must lie inside the range
    /// widened by half its width on each side: a floor of 90 and a ceiling of 110 accept strikes 80
    /// through 120.
    /// </summary>
    private static bool Pick(LadderStep step, decimal delta, OptionScanCriteria criteria, decimal min, decimal max)
    {
        var range = criteria.Range;
        if (range is null)
        {
            return InBand(delta, min, max);
        }

        var half_window = (range.Ceiling - range.Floor) / 2m;
        return step.Strike >= range.Floor - half_window && step.Strike <= range.Ceiling + half_window;
    }

    /// <summary>
    /// Lazily yields strike arrays, always in ascending strike order, for one family over one
    /// ladder; which leg is bought or sold at each strike comes from the catalog geometry in the
    /// plan builder. Wing widths are counted in ladder steps, not in price, and are capped by
    /// MaxWidthSteps with a floor of one.
    /// </summary>
    private static IEnumerable<decimal[]> Enumerate(OptionStrategyKind kind, IReadOnlyList<LadderStep> ladder, OptionScanCriteria criteria)
    {
        var width_cap = Math.Max(1, criteria.MaxWidthSteps);
        var n = ladder.Count;

        switch (kind)
        {
            case OptionStrategyKind.BearCallSpread:
                // The step tested against the short-delta band is the lower strike, and its
                // partners are the next one to width_cap strikes above it.
                for (var si = 0; si < n; si++)
                {
                    if (!Pick(ladder[si], ladder[si].CallDelta, criteria, criteria.ShortDeltaMin, criteria.ShortDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o <= width_cap && si + o < n; o++)
                    {
                        yield return [ladder[si].Strike, ladder[si + o].Strike];
                    }
                }

                break;

            case OptionStrategyKind.BullPutSpread:
                // Here the tested step is the upper strike and its partners come from below, so
                // each array still runs low then high.
                for (var si = 0; si < n; si++)
                {
                    if (!Pick(ladder[si], ladder[si].PutDelta, criteria, criteria.ShortDeltaMin, criteria.ShortDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o <= width_cap && si - o >= 0; o++)
                    {
                        yield return [ladder[si - o].Strike, ladder[si].Strike];
                    }
                }

                break;

            case OptionStrategyKind.BullCallSpread:
                for (var si = 0; si < n; si++)
                {
                    // Same shape as the bear call spread, but the lower strike is tested against
                    // the long-delta band.
                    if (!Pick(ladder[si], ladder[si].CallDelta, criteria, criteria.LongDeltaMin, criteria.LongDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o <= width_cap && si + o < n; o++)
                    {
                        yield return [ladder[si].Strike, ladder[si + o].Strike];
                    }
                }

                break;

            case OptionStrategyKind.BearPutSpread:
                // Mirrors the bull put spread, with the long-delta band applied to the upper
                // strike.
                for (var si = 0; si < n; si++)
                {
                    if (!Pick(ladder[si], ladder[si].PutDelta, criteria, criteria.LongDeltaMin, criteria.LongDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o <= width_cap && si - o >= 0; o++)
                    {
                        yield return [ladder[si - o].Strike, ladder[si].Strike];
                    }
                }

                break;

            case OptionStrategyKind.IronCondor:
            case OptionStrategyKind.InverseIronCondor:
                // The short put at `putIdx` always sits below the short call at `callIdx`. Both wings use
                // the same step count `o`, and the loop stops at the first width that runs off the
                // ladder.
                for (var putIdx = 0; putIdx < n; putIdx++)
                {
                    if (!Pick(ladder[putIdx], ladder[putIdx].PutDelta, criteria, criteria.ShortDeltaMin, criteria.ShortDeltaMax))
                    {
                        continue;
                    }

                    for (var callIdx = putIdx + 1; callIdx < n; callIdx++)
                    {
                        if (!Pick(ladder[callIdx], ladder[callIdx].CallDelta, criteria, criteria.ShortDeltaMin, criteria.ShortDeltaMax))
                        {
                            continue;
                        }

                        for (var o = 1; o <= width_cap; o++)
                        {
                            if (putIdx - o < 0 || callIdx + o >= n)
                            {
                                break;
                            }

                            yield return [ladder[putIdx - o].Strike, ladder[putIdx].Strike, ladder[callIdx].Strike, ladder[callIdx + o].Strike];
                        }
                    }
                }

                break;

            case OptionStrategyKind.IronButterfly:
            case OptionStrategyKind.InverseIronButterfly:
                for (var mi = 0; mi < n; mi++)
                {
                    // Both a call and a put ticker must exist at the body strike, yet only its
                    // call delta is tested; the wings are symmetric, o steps on each side.
                    if (!ladder[mi].HasBoth)
                    {
                        continue;
                    }

                    if (!Pick(ladder[mi], ladder[mi].CallDelta, criteria, criteria.LongDeltaMin, criteria.LongDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o <= width_cap; o++)
                    {
                        if (mi - o < 0 || mi + o >= n)
                        {
                            break;
                        }

                        yield return [ladder[mi - o].Strike, ladder[mi].Strike, ladder[mi + o].Strike];
                    }
                }

                break;

            case OptionStrategyKind.LongCallButterfly:
            case OptionStrategyKind.LongPutButterfly:
            case OptionStrategyKind.ShortCallButterfly:
            case OptionStrategyKind.ShortPutButterfly:
                // The put variants test the body's put delta and the call variants its call delta;
                // the wings are symmetric as in the iron butterfly, without the both-sides
                // requirement.
                var put = kind is OptionStrategyKind.LongPutButterfly or OptionStrategyKind.ShortPutButterfly;
                for (var mi = 0; mi < n; mi++)
                {
                    if (!Pick(ladder[mi], DeltaOf(ladder[mi], put), criteria, criteria.LongDeltaMin, criteria.LongDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o <= width_cap; o++)
                    {
                        if (mi - o < 0 || mi + o >= n)
                        {
                            break;
                        }

                        yield return [ladder[mi - o].Strike, ladder[mi].Strike, ladder[mi + o].Strike];
                    }
                }

                break;

            case OptionStrategyKind.LongCondor:
            case OptionStrategyKind.LongPutCondor:
            case OptionStrategyKind.ShortCallCondor:
            case OptionStrategyKind.ShortPutCondor:
                // Both inner strikes, ai and bi = ai + o, must pass the band, and the outer wings
                // share one width w, so every condor runs low, ai, bi, high with equal outer gaps.
                put = kind is OptionStrategyKind.LongPutCondor or OptionStrategyKind.ShortPutCondor;
                for (var ai = 0; ai < n; ai++)
                {
                    if (!Pick(ladder[ai], DeltaOf(ladder[ai], put), criteria, criteria.LongDeltaMin, criteria.LongDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o <= width_cap && ai + o < n; o++)
                    {
                        var bi = ai + o;

                        if (!Pick(ladder[bi], DeltaOf(ladder[bi], put), criteria, criteria.LongDeltaMin, criteria.LongDeltaMax))
                        {
                            // A failing bi skips only that inner width; wider inner widths are
                            // still tried.
                            continue;
                        }

                        for (var w = 1; w <= width_cap; w++)
                        {
                            if (ai - w < 0 || bi + w >= n)
                            {
                                break;
                            }

                            yield return [ladder[ai - w].Strike, ladder[ai].Strike, ladder[bi].Strike, ladder[bi + w].Strike];
                        }
                    }
                }

                break;

            case OptionStrategyKind.CallBrokenWing:
            case OptionStrategyKind.PutBrokenWing:
            case OptionStrategyKind.InverseCallBrokenWing:
            case OptionStrategyKind.InversePutBrokenWing:
                // Broken wings pair a narrow wing of o steps with a strictly wider wing of r
                // steps, so nothing is yielded unless width_cap is at least 2. For calls the
                // narrow wing sits below the body, for puts above it. Example: body index 5 with
                // width_cap 3, call variant, yields index triples 4,5,7 then 4,5,8 then 3,5,8.
                put = kind is OptionStrategyKind.PutBrokenWing or OptionStrategyKind.InversePutBrokenWing;

                for (var mi = 0; mi < n; mi++)
                {
                    if (!Pick(ladder[mi], DeltaOf(ladder[mi], put), criteria, criteria.LongDeltaMin, criteria.LongDeltaMax))
                    {
                        continue;
                    }

                    for (var o = 1; o < width_cap; o++)
                    {
                        for (var r = o + 1; r <= width_cap; r++)
                        {
                            int lo, hi;
                            if (!put)
                            {
                                lo = mi - o; hi = mi + r;
                            }
                            else
                            {
                                lo = mi - r; hi = mi + o;
                            }

                            if (lo < 0 || hi >= n)
                            {
                                continue;
                            }

                            yield return [ladder[lo].Strike, ladder[mi].Strike, ladder[hi].Strike];
                        }
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Picks the put or the call delta of a step for families that come in both flavours.
    /// </summary>
    private static decimal DeltaOf(LadderStep step, bool put) => put ? step.PutDelta : step.CallDelta;

    /// <summary>
    /// Prices one strike combination into a plan and applies the filters in a fixed order: plan
    /// availability, order-book liquidity, bounded loss and profit, loss cap, return on risk,
    /// legging cost, probability of profit, target price, budget and price range. The first failure
    /// counts one reason and returns null; a pass returns a candidate with its derived figures
    /// rounded.
    /// </summary>
    private static OptionScanCandidate? Evaluate(
        OptionStrategyKind kind,
        string underlying,
        DateOnly expiry,
        decimal[] strikes,
        IReadOnlyList<OptionInstrumentDto> slice,
        IReadOnlyList<OptionTickerDto> tickers,
        decimal underlyingPrice,
        OptionScanCriteria criteria,
        IReadOnlyDictionary<decimal, decimal> callDeltas,
        int dte,
        Dictionary<string, int> reasons)
    {
        // The plan uses this single expiry, crossable execution prices and the requested quantity,
        // with the slice and tickers of this expiry only.
        var plan = OptionStrategyPlanBuilder.Build(
            OptionStrategyCatalog.Get(kind),
            underlying,
            [expiry],
            strikes,
            criteria.Quantity,
            slice,
            tickers,
            underlyingPrice,
            OptionExecutionPricing.Crossable,
            null);

        if (!plan.IsExecutable)
        {
            Count(reasons, "قرارداد یا قیمت موجود نیست");
            return null;
        }

        // Every leg must have a book before the worst-leg figures below are taken; a bookless leg
        // counts under the same liquidity reason as a thin one.
        if (plan.Legs.Any(l => !l.HasBook))
        {
            Count(reasons, "نقدشوندگی (OI/حجم/اسپرد)");
            return null;
        }

        // Liquidity is judged by the weakest leg: the widest spread and the smallest open interest
        // and volume across all legs.
        var worst_spread = plan.Legs.Max(l => l.SpreadPercent);
        var worst_oi = plan.Legs.Min(l => l.OpenInterest);
        var worst_volume = plan.Legs.Min(l => l.Volume24h);

        // A MaxSpreadPercent of 0 turns the spread test off, while the open-interest and volume
        // minimums always apply.
        if (worst_oi < criteria.MinOpenInterest || worst_volume < criteria.MinVolume24h
            || (criteria.MaxSpreadPercent > 0 && worst_spread > criteria.MaxSpreadPercent))
        {
            Count(reasons, "نقدشوندگی (OI/حجم/اسپرد)");
            return null;
        }

        var metrics = OptionStrategyMath.Compute(plan, callDeltas);

        // Combinations whose maximum loss or profit is unknown, zero or negative are dropped,
        // which also keeps the division below away from zero.
        if (metrics.MaxLoss is not decimal max_loss || max_loss <= 0 || metrics.MaxProfit is not decimal max_profit || max_profit <= 0)
        {
            Count(reasons, "زیان کران\u200Cناپذیر");
            return null;
        }

        if (criteria.MaxLossUsd is decimal loss_cap && max_loss > loss_cap)
        {
            Count(reasons, "سقف زیان دلاری");
            return null;
        }

        // Example: a max profit of 30 against a max loss of 70 gives about 0.4286, which the
        // candidate keeps to four decimals.
        var return_on_risk = max_profit / max_loss;

        // In range mode the return-on-risk and probability filters are skipped, and the range
        // score decides instead.
        if (criteria.Range is null && return_on_risk < criteria.MinReturnOnRisk)
        {
            Count(reasons, "بازده به ریسک");
            return null;
        }

        if (criteria.MaxLeggingCostUsd is decimal legging_cap && metrics.LeggingCostUsd > legging_cap)
        {
            Count(reasons, "هزینهٔ عبور از اسپرد");
            return null;
        }

        var pop = metrics.ProbabilityOfProfit;

        // With a positive minimum, a missing probability fails as well as a low one; a minimum of
        // 0 disables this filter.
        if (criteria.Range is null && criteria.MinProbabilityOfProfit > 0 && (pop is null || pop < criteria.MinProbabilityOfProfit))
        {
            Count(reasons, "احتمال سود");
            return null;
        }

        // Preset modes move the current price by the mode's percentage and round to cents: a price
        // of 100 with a 5 percent preset gives a target of 105.00. A preset with a non-positive
        // underlying price yields null and is rejected just below.
        var target_price = criteria.TargetMode switch
        {
            OptionScanTargetMode.Custom => criteria.TargetPrice,
            OptionScanTargetMode.Bullish or OptionScanTargetMode.Bearish or OptionScanTargetMode.Neutral or OptionScanTargetMode.VeryBearish or OptionScanTargetMode.VeryBullish
                when underlyingPrice > 0 => decimal.Round(underlyingPrice * (1 + OptionScanCriteria.TargetPercentFor(criteria.TargetMode).Value / 100), 2, MidpointRounding.AwayFromZero),
            _ => null,
        };
        // `Off`, `Custom` and `Directional` may legitimately reach this point without a target
        // price. `Custom` is already guaranteed positive by the validation in `Scan`.
        if (target_price is null && criteria.TargetMode is not (OptionScanTargetMode.Off or OptionScanTargetMode.Custom or OptionScanTargetMode.Directional))
        {
            Count(reasons, "داده ناکافی");
            return null;
        }

        if (target_price is not null && (!metrics.IsPayoffValid || metrics.Curve.Count == 0))
        {
            Count(reasons, "قیمت هدف نامعتبر");
            return null;
        }

        // Directional mode takes the curve spot with the highest profit as its target; among equal
        // profits the earliest curve point wins, because the descending sort is stable.
        if (criteria.TargetMode == OptionScanTargetMode.Directional && metrics.Curve.Count > 0)
        {
            target_price = metrics.Curve.OrderByDescending(p => p.Profit).First().Spot;
        }

        // Profit at target is the plan's expiry payoff at that spot, rounded to cents, and stays
        // null when there is no target.
        var profit_at_target = target_price is not decimal target_price_ok
            ? (decimal?)null : decimal.Round(OptionStrategyMath.PayoffAt(plan, target_price_ok), 2, MidpointRounding.AwayFromZero);

        // Distance is the signed percent move from the current price: a target of 105 against 100
        // gives 5.00, and 95 gives -5.00.
        var distance = target_price is not decimal target_price_raw || underlyingPrice <= 0 ? (decimal?)null
            : decimal.Round((target_price_raw - underlyingPrice) / underlyingPrice * 100, 2, MidpointRounding.AwayFromZero);
        decimal? budget_consumed = null;
        // Budget use is the amount at risk for a credit trade, or the net debit paid otherwise,
        // plus taker entry fees.
        if (criteria.MaxBudgetUsd is decimal budget_cap)
        {
            var fees = EntryFeesTotal(plan, underlyingPrice, criteria.FeePolicy!);
            if (fees is null)
            {
                Count(reasons, "سیاست کارمزد ناقص");
                return null;
            }

            // Example: a credit spread with a max loss of 70 and fees of 1.20 consumes 71.20,
            // which fails a budget of 70.
            budget_consumed = decimal.Round((metrics.IsCredit ? max_loss : metrics.NetDebit) + fees.Value, 2, MidpointRounding.AwayFromZero);

            if (budget_consumed > budget_cap)
            {
                Count(reasons, "عبور از بودجه");
                return null;
            }
        }

        OptionRangeOutcome? range = null;
        var criteria_range = criteria.Range;
        if (criteria_range is not null)
        {
            // Fees are optional here: without a fee policy the range outcome is computed with null
            // fees, whereas the budget path requires them.
            var fees = criteria.FeePolicy is { } policy ? EntryFeesTotal(plan, underlyingPrice, policy) : null;
            range = OptionRangeOutcome.Compute(plan, criteria_range, fees);
            // Only a positive range score survives, so a score of exactly zero is rejected too.
            if (range.Score <= 0)
            {
                Count(reasons, "در بازهٔ قیمت شما سود نمی\u200Cدهد");
                return null;
            }
        }

        // Expected value weighs max profit by the probability of profit and max loss by its
        // complement, with the probability as a fraction: 0.7 times 30 minus 0.3 times 70 gives
        // 0.00.
        var expected_value = pop is null ? (decimal?)null : decimal.Round(pop.Value * max_profit - (1 - pop.Value) * max_loss, 2, MidpointRounding.AwayFromZero);

        return new OptionScanCandidate
        {
            Plan = plan,
            Metrics = metrics,
            ReturnOnRisk = decimal.Round(return_on_risk, 4, MidpointRounding.AwayFromZero),
            ProbabilityOfProfit = pop,
            ExpectedValue = expected_value,
            WorstSpreadPercent = decimal.Round(worst_spread, 2, MidpointRounding.AwayFromZero),
            WorstOpenInterest = worst_oi,
            DaysToExpiry = dte,
            ProfitAtTarget = profit_at_target,
            TargetDistancePercent = distance,
            BudgetConsumed = budget_consumed,
            Range = range,
        };
    }

    /// <summary>
    /// Sums the taker fees for opening every leg at its premium and quantity. It returns 0 for a
    /// plan with no legs, and null when the underlying price is not positive or any leg's fee
    /// cannot be computed, so a partial total is never returned.
    /// </summary>
    private static decimal? EntryFeesTotal(OptionStrategyPlan plan, decimal underlyingPrice, OptionFeePolicy policy)
    {
        if (plan.Legs.Count == 0)
        {
            return 0;
        }

        if (underlyingPrice <= 0)
        {
            return null;
        }

        var total = 0m;
        foreach (var leg in plan.Legs)
        {
            var fee = OptionFeeCalculator.TradeFee(
                policy,
                OptionFeeStyle.Taker,
                underlyingPrice,
                leg.Premium,
                leg.Quantity);

            if (fee is null)
            {
                return null;
            }

            total += fee.Value;
        }

        return total;
    }

    /// <summary>
    /// Adds one to a reason's count, starting it at 1 on first use.
    /// </summary>
    private static void Count(Dictionary<string, int> reasons, string key)
    {
        reasons[key] = reasons.TryGetValue(key, out var n) ? n + 1 : 1;
    }

    /// <summary>
    /// Builds a result that carries only the rejection counts, leaving every other property at its
    /// default.
    /// </summary>
    private static OptionScanResult EmptyWith(Dictionary<string, int> reasons)
    {
        return new OptionScanResult { RejectionReasons = reasons };
    }

    /// <summary>
    /// Re-ranks an existing candidate list under another sort without scanning again; null or empty
    /// input gives an empty list.
    /// </summary>
    public static IReadOnlyList<OptionScanCandidate> Reorder(IReadOnlyList<OptionScanCandidate> candidates, OptionScanSort sort)
    {
        return candidates is null || candidates.Count == 0 ? [] : Sort(candidates, sort).ToList();
    }

    /// <summary>
    /// Each sort has a fallback key, mostly return on risk, and missing values sink to the bottom
    /// through placeholders such as -1, 0 or decimal.MinValue. Under ProfitAtTarget, candidates
    /// with a positive profit at target come first, then by that profit. Ties keep input order
    /// because LINQ ordering is stable.
    /// </summary>
    private static IEnumerable<OptionScanCandidate> Sort(IReadOnlyList<OptionScanCandidate> candidates, OptionScanSort sort)
    {
        return sort switch
        {
            OptionScanSort.Probability => candidates.OrderByDescending(c => c.ProbabilityOfProfit ?? -1).ThenByDescending(c => c.ReturnOnRisk),
            OptionScanSort.ExpectedValue => candidates.OrderByDescending(c => c.ExpectedValue ?? decimal.MinValue).ThenByDescending(c => c.ReturnOnRisk),
            OptionScanSort.MaxProfit => candidates.OrderByDescending(c => c.Metrics.MaxProfit ?? 0).ThenByDescending(c => c.ReturnOnRisk),
            OptionScanSort.LeggingCost => candidates.OrderBy(c => c.Metrics.LeggingCostUsd).ThenByDescending(c => c.ReturnOnRisk),
            OptionScanSort.NearestExpiry => candidates.OrderBy(c => c.DaysToExpiry).ThenByDescending(c => c.ReturnOnRisk),
            OptionScanSort.RangeResult => candidates.OrderByDescending(c => c.Range?.Score ?? decimal.MinValue).ThenByDescending(c => c.Range?.Worst ?? decimal.MinValue).ThenByDescending(c => c.ReturnOnRisk),
            OptionScanSort.ProfitAtTarget => candidates.OrderByDescending(c => c.ProfitAtTarget is { } t && t > 0).ThenByDescending(c => c.ProfitAtTarget ?? decimal.MinValue).ThenByDescending(c => c.ReturnOnRisk),
            _ => candidates.OrderByDescending(c => c.ReturnOnRisk).ThenByDescending(c => c.ProbabilityOfProfit ?? 0),
        };
    }

    /// <summary>
    /// برچسبِ نمایشیِ معیارِ مرتب‌سازی.
    /// </summary>
    public static string SortLabel(OptionScanSort sort) => sort switch
    {
        OptionScanSort.Probability => "احتمال سود",
        OptionScanSort.ExpectedValue => "ارزش انتظاری بدبینانه",
        OptionScanSort.MaxProfit => "بیشترین سود",
        OptionScanSort.LeggingCost => "کمترین هزینهٔ اسپرد",
        OptionScanSort.NearestExpiry => "نزدیک\u200Cترین سررسید",
        OptionScanSort.RangeResult => "سود در بازهٔ قیمت شما (سررسید)",
        OptionScanSort.ProfitAtTarget => "سود در هدف (سررسید)",
        _ => "بازده به ریسک",
    };

    /// <summary>
    /// توضیح می‌دهد چرا نتیجه‌ای نماند و کدام علتِ رد بیشترین بوده است.
    /// </summary>
    public static string ExplainEmpty(OptionScanResult result)
    {
        // Zero evaluations means no combination was enumerated at all, so no filter can be blamed.
        ArgumentNullException.ThrowIfNull(result);

        if (result.Evaluated == 0)
        {
            return "هیچ ترکیبی ساخته نشد — بازهٔ سررسید یا باند دلتا آن\u200Cقدر تنگ است که هیچ استرایکی داخلش نمی\u200Cافتد.";
        }

        var top = result.TopRejectionReason;
        // The top reason's count is read back from the dictionary, and a missing reason leaves it
        // at 0.
        var top_n = top is not null && result.RejectionReasons.TryGetValue(top, out var count) ? count : 0;

        // Counts use invariant thousands separators, so 12345 prints as 12,345.
        var message = result.Evaluated.ToString("N0", CultureInfo.InvariantCulture) + " ترکیب بررسی شد و هیچ\u200Cکدام نگذشت";
        if (top is not null)
        {
            message += $" — بیشترین ردها ({top_n.ToString("N0", CultureInfo.InvariantCulture)} مورد) به\u200Cخاطر «{top}» بود. "
                + "همان فیلتر را شل کنید.";
        }
        else
        {
            message += ".";
        }

        return message;
    }
}
