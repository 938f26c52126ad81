using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// آمار کل میز کار در حالت تحلیل: خالص بدهی، یونانی‌های خالص، سود و زیان و
/// نمودار خالص پاها. عمداً فقط‌خواندنی است (مستقل از دستگاه حالت کسب).
/// </summary>
public static class OptionWorkspaceStats
{
    private const decimal ChartPadding = 0.15m;
    internal const decimal FeeTailHorizonMultiple = 2m;

    /// <summary>سود و زیان سررسید کل پوزیشن (پاهای فعال + سهم) در قیمت پایهٔ داده‌شده.</summary>
    public static decimal PayoffAt(OptionStrategyWorkspace workspace, decimal spot)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        decimal total = 0;
        foreach (var leg in workspace.ActiveLegs)
            total += leg.PayoffAt(spot);
        if (workspace.Stock is { } stock)
            total += stock.PayoffAt(spot);
        return total;
    }

    /// <summary>
    /// شیب سود و زیان بالای بزرگ‌ترین اعتصاب: جمع علامت × تعداد پاهای call
    /// به‌علاوهٔ دلتای سهم.
    /// </summary>
    public static decimal SlopeAbove(OptionStrategyWorkspace workspace) =>
        workspace.ActiveLegs
                 .Where(l => l.Type == OptionType.Call)
                 .Sum(l => l.Sign * l.Quantity)
        + (workspace.Stock?.Delta ?? 0m);

    /// <summary>
    /// شیب سود و زیان زیر کوچک‌ترین اعتصاب (قرینهٔ <see cref="SlopeAbove"/> برای
    /// پاهای put) به‌علاوهٔ دلتای سهم.
    /// </summary>
    public static decimal SlopeBelow(OptionStrategyWorkspace workspace) =>
        workspace.ActiveLegs
                 .Where(l => l.Type == OptionType.Put)
                 .Sum(l => -l.Sign * l.Quantity)
        + (workspace.Stock?.Delta ?? 0m);

    /// <summary>
    /// آمار کل میز. اگر پاها سررسید متفاوت داشته باشند، سود و زیان سررسید محاسبه نمی‌شود.
    /// </summary>
    /// <param name="workspace">میز کار.</param>
    /// <param name="callDeltaCurve">جفت‌های (اعتصاب، دلتای call بازار) برای تخمین احتمال سود؛ null ⇒ تخمین در دسترس نیست.</param>
    /// <param name="feePolicy">
    /// سیاست کارمزد. اگر کارمزد ورود کامل محاسبه شود و نرخ تسویه تعریف شده باشد،
    /// <see cref="OptionWorkspaceMetrics.NetOfFees"/> با کارمزد ورود و کارمزد تسویه پر می‌شود.
    /// </param>
    /// <param name="feeStyle">سبک کارمزد ورود (Taker یا Maker).</param>
    public static OptionWorkspaceMetrics Compute(
        OptionStrategyWorkspace workspace,
        IReadOnlyList<(decimal Strike, decimal CallDelta)>? callDeltaCurve = null,
        OptionFeePolicy? feePolicy = null, OptionFeeStyle feeStyle = OptionFeeStyle.Taker)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        var active = workspace.ActiveLegs;

        // خالص بدهی: پای بدهکار (خرید) - پای بستانکار (فروش) همراه سهم پایه.
        var stockCost = workspace.Stock?.SignedEntryCost ?? 0m;

        var netEntryCost = active.Sum(l => l.SignedEntryCost) + stockCost;
        // هزینهٔ ورود با قیمت میانی؛ اختلافش با هزینهٔ واقعی، هزینهٔ legging است.
        var midCost = active.Sum(l => l.Sign * l.MidPremium * l.Quantity) + stockCost;
        var metrics = new OptionWorkspaceMetrics
        {
            NetEntryCost = Round2(netEntryCost),
            NetMidCost = Round2(midCost),
            LeggingCostUsd = Round2(Math.Abs(netEntryCost - midCost)),
            NetDelta = active.Sum(l => l.Sign * l.Delta * l.Quantity) + (workspace.Stock?.Delta ?? 0m),
            NetGamma = active.Sum(l => l.Sign * l.Gamma * l.Quantity),
            NetVega = active.Sum(l => l.Sign * l.Vega * l.Quantity),
            NetTheta = active.Sum(l => l.Sign * l.Theta * l.Quantity),
            ActiveLegCount = active.Count,
            ExcludedLegCount = workspace.ExcludedLegCount,
            LegsWithoutEntry = active.Count(l => !l.HasEntryPrice)
        };

        var blockers = new List<string>();
        if (active.Count == 0)
            blockers.Add("میز کار پای فعالی ندارد.");
        else
        {
            if (metrics.LegsWithoutEntry > 0)
                blockers.Add($"{metrics.LegsWithoutEntry} پای فعال نه قیمت ورود دستی دارد نه کوت بازار — " +
                             "سود/زیان بدون قیمت ورود معنا ندارد؛ قیمت دستی بزنید یا کوت را تازه کنید.");
            if (workspace.Stock is { HasPrice: false })
                blockers.Add("پایهٔ سهم قیمت ندارد — سود و زیان استراتژی بدون قیمت سهم معنا ندارد.");
            if (!workspace.IsSingleExpiry)
                blockers.Add("پاهای میز سررسید متفاوت دارند — سود/زیان سررسید، سربه‌سر و نمودار محاسبه نمی‌شوند، چون در سررسید پای نزدیک، پای دور هنوز ارزش زمانی دارد و قیمت‌گذاری‌اش نیازمند مدل است. خالص پرداختی و یونانی‌ها معتبرند.");
        }

        // When there is any blocker, it returns before any payoff or fee work. Net cost and greeks
        // are still returned, but IsPayoffValid is false and every reason is joined into Caveat.
        if (blockers.Count > 0)
            return metrics with { IsPayoffValid = false, Caveat = string.Join(" ", blockers) };

        // کارمزد ورود (حتی اگر کارمزد تسویه قابل محاسبه نباشد).
        OptionFeeReport? feeReport = null;
        if (feePolicy is not null)
            feeReport = BuildFeeReport(workspace, metrics.NetEntryCost, feePolicy, feeStyle);

        OptionWorkspaceMetrics? feeMetrics = null;
        // Fee-adjusted figures need both complete entry fees and a settlement rate. Otherwise
        // NetOfFees stays null.
        if (feeReport is { IsComplete: true } && feePolicy is { CanSettle: true })
        {
            // کارمزد تسویهٔ هر پای اعمال‌شده: نرخ × قیمت پایه، حداکثر سقف × ارزش ذاتی.
            var entryFees = feeReport.EntryFees.Value;
            var deliveryCap = feePolicy.DeliveryFeeCap.Value;
            decimal DeliveryRateOf(OptionWorkspaceLeg l) => l.DeliveryFeeRate ?? feePolicy!.DeliveryRate.GetValueOrDefault();
            // The crossover points are added as extra knots because the fee-adjusted payoff
            // changes slope there. Sampling only at strikes would miss those kinks.
            IReadOnlyList<decimal> deliveryKnots = active.Any(l => DeliveryRateOf(l) > 0m)
                ? DeliveryCapCrossoverKnots(active, feePolicy)
                : Array.Empty<decimal>();
            decimal NetPayoffAt(decimal s, bool rightLimit)
            {
                // روی خود اعتصاب، جهت حد تعیین می‌کند که پا اعمال می‌شود یا نه.
                var sample = rightLimit ? s + 0.005m : s - 0.005m;
                decimal deliver = 0;
                foreach (var l in active)
                {
                    // Evaluating a half-cent to the right or left of the strike decides whether a
                    // leg sitting exactly on its strike counts as exercised. With that offset,
                    // right and left limits at a strike can differ, which the break-even jump
                    // check relies on.
                    bool exercised = l.Type == OptionType.Call ? sample > l.Strike : sample < l.Strike;
                    if (exercised)
                    {
                        var frate = DeliveryRateOf(l);
                        // The settlement fee is the smaller of the rate times spot and the cap
                        // times intrinsic value. Example: rate 0.001, cap 0.1, spot 120, call
                        // strike 100 gives min(0.12, 2) = 0.12 per unit. At spot 100.5 it gives
                        // min(0.1005, 0.05) = 0.05.
                        deliver += Math.Min(frate * s, deliveryCap * l.IntrinsicAt(s)) * l.Quantity;
                    }
                }
                return PayoffAt(workspace, s) - entryFees - deliver;
            }
            var callDeliverySlope = active.Where(l => l.Type == OptionType.Call).Sum(l => DeliveryRateOf(l) * l.Quantity);
            var putDeliverySlope = active.Where(l => l.Type == OptionType.Put).Sum(l => DeliveryRateOf(l) * l.Quantity);
            var grossSlopeAbove = SlopeAbove(workspace);
            var netSlopeAbove = grossSlopeAbove - callDeliverySlope;
            // کارمزد تسویه شیب بالا را منفی کرده: زیان خالص تا افق محدود سنجیده می‌شود.
            decimal? tailHorizon = grossSlopeAbove >= 0 && netSlopeAbove < 0 ? FeeTailHorizon(workspace) : null;
            // The gross slope is passed as the bound shape, so settlement fees alone never make
            // max loss read as unbounded.
            var netMetrics = ComputeCore(workspace, metrics with { Fee = feeReport },
                NetPayoffAt,
                netSlopeAbove,
                SlopeBelow(workspace) - putDeliverySlope, callDeltaCurve, feeReport, deliveryKnots,
                boundSlopeAbove: grossSlopeAbove, tailHorizon: tailHorizon);
            // Entry fees are folded into the net entry cost here. NetOfFees is cleared so the fee
            // metrics never nest another fee result.
            feeMetrics = netMetrics with { NetEntryCost = Round2(netMetrics.NetEntryCost + entryFees), NetOfFees = null };
        }
        else if (feeReport is { IsComplete: true })
        {
            // کارمزد محاسبه شد ولی تسویه نه (نرخ تسویه تعریف نشده) — فقط خالص ورود نمایش و افشا.
            feeReport = feeReport with { Caveat = "نرخ کارمزد تسویه نامشخص است — سربه‌سر و حداکثر سود/زیان خالص محاسبه نشدند؛ فقط خالص پرداختی با کارمزد ورود معتبر است." };
        }
        // The gross result is always computed. The fee-adjusted result, when present, is attached
        // to it as NetOfFees.
        return ComputeCore(workspace, metrics with { Fee = feeReport },
            (s, _) => PayoffAt(workspace, s), SlopeAbove(workspace), SlopeBelow(workspace),
            callDeltaCurve, feeReport) with { NetOfFees = feeMetrics };
    }

    /// <summary>
    /// قیمت‌های پایه‌ای که در آن کارمزد تسویهٔ هر پا از نرخ به سقف می‌رسد
    /// (call: سقف × اعتصاب / (سقف − نرخ)؛ put: سقف × اعتصاب / (سقف + نرخ)).
    /// </summary>
    internal static IReadOnlyList<decimal> DeliveryCapCrossoverKnots(IReadOnlyList<OptionWorkspaceLeg> legs, OptionFeePolicy policy)
    {
        if (policy.DeliveryRate is not { } rate || policy.DeliveryFeeCap is not { } cap) return Array.Empty<decimal>();
        var knots = new List<decimal>();
        foreach (var l in legs)
        {
            var r = l.DeliveryFeeRate ?? rate;
            if (r <= 0) continue;
            // The crossover is where rate times S equals cap times intrinsic. For a call, r·S =
            // cap·(S−K) solves to S = cap·K/(cap−r). If cap ≤ r the rate always stays below the
            // cap, so no knot is added. Example: cap 0.1, r 0.01, K 100 gives 111.11.
            decimal k = l.Type == OptionType.Call
                ? (cap <= r ? 0m : cap * l.Strike / (cap - r))
                : cap * l.Strike / (cap + r);
            if (k > 0) knots.Add(Round2(k));
        }
        return knots;
    }

    /// <summary>افق قیمتی که زیان خالص با کارمزد تسویه تا آن سنجیده می‌شود: ضریبی از بیشینهٔ قیمت پایه و اعتصاب‌ها.</summary>
    internal static decimal FeeTailHorizon(OptionStrategyWorkspace workspace)
    {
        var maxStrike = workspace.ActiveLegs.Count > 0
            ? workspace.ActiveLegs.Max(l => l.Strike) : 0m;
        return Math.Round(FeeTailHorizonMultiple * Math.Max(
            workspace.UnderlyingPrice, maxStrike), 0, MidpointRounding.AwayFromZero);
    }

    /// <summary>گزارش کارمزد ورود پاهای فعال بر پایهٔ سیاست کارمزد.</summary>
    private static OptionFeeReport BuildFeeReport(OptionStrategyWorkspace workspace, decimal grossNetEntryCost, OptionFeePolicy policy, OptionFeeStyle style)
    {
        static string Chain(OptionFeeStyle s) => s == OptionFeeStyle.Taker ? "Taker" : "Maker";
        var active = workspace.ActiveLegs;
        if (active.Count == 0) return OptionFeeReport.Incomplete(style, "میز کار پای فعالی ندارد — کارمزدی برای محاسبه نیست.");
        if (workspace.UnderlyingPrice <= 0) return OptionFeeReport.Incomplete(style, "قیمت فعلی پایه برای کارمزد (که بر ارزش پایه است) در دسترس نیست — اعداد خالص محاسبه نشدند.");
        // Any stock position makes the fee report incomplete, because stock purchase fees are not
        // modelled.
        if (workspace.Stock is not null) return OptionFeeReport.Incomplete(style, "کارمزد خرید سهم لحاظ نشده — اعداد خالص پس از کارمزد محاسبه نشدند.");
        if (!policy.HasRateFor(style)) return OptionFeeReport.Incomplete(style, $"نرخ کارمزد {Chain(style)} در سیاست تعریف نشده — اعداد خالص پس از کارمزد محاسبه نشدند.");

        var legFees = new List<OptionLegFeeEntry>(active.Count);
        decimal sum = default;
        foreach (var leg in active)
        {
            // The premium used for the fee falls back from the entry price, to the mid, to the
            // mark. Any missing per-leg fee makes the whole report incomplete, so sums are never
            // partial.
            var feePremium = leg.HasEntryPrice ? leg.EffectiveEntry : (leg.MidPremium > 0 ? leg.MidPremium : leg.Mark);
            var fee = OptionFeeCalculator.TradeFee(policy, style, workspace.UnderlyingPrice, feePremium, leg.Quantity);
            if (fee is not { } value) return OptionFeeReport.Incomplete(style, "کارمزد یکی از پاها محاسبه نشد.");
            sum += value;
            legFees.Add(new(leg.Symbol, leg.Quantity, Round2(value)));
        }

        return new OptionFeeReport
        {
            Style = style,
            IsComplete = true,
            EntryFees = Round2(sum),
            NetDebitWithFees = Round2(grossNetEntryCost + sum),
            Legs = legFees
        };
    }

    /// <summary>
    /// هستهٔ محاسبهٔ سود و زیان: سربه‌سرها، بیشینهٔ سود و زیان، نسبت سود به زیان،
    /// احتمال سود و نمودار از روی <paramref name="payoffLimitAt"/> (حد جهتی در هر نقطه).
    /// </summary>
    private static OptionWorkspaceMetrics ComputeCore(
        OptionStrategyWorkspace workspace, OptionWorkspaceMetrics baseMetrics,
        Func<decimal, bool, decimal> payoffLimitAt, decimal slopeAbove, decimal slopeBelow,
        IReadOnlyList<(decimal Strike, decimal CallDelta)>? callDeltaCurve, OptionFeeReport? fee,
        IEnumerable<decimal>? extraKnots = null, decimal? boundSlopeAbove = null, decimal? tailHorizon = null)
    {
        var knots = KnotsOf(workspace.ActiveLegs);
        if (extraKnots is not null)
            knots = knots.Concat(extraKnots).Where(k => k >= 0).Distinct().OrderBy(k => k).ToList();

        // حد راست در ابتدای هر بازه و حد چپ در انتهای آن.
        int n = knots.Count - 1;
        // With fewer than two knots there are no intervals. Validity is flagged, but no
        // break-evens or max figures are produced.
        if (n < 1)
            return baseMetrics with { IsPayoffValid = true, Fee = fee };

        var right = new decimal[n];
        var left = new decimal[n];
        for (int i = 0; i < n; i++)
        {
            right[i] = payoffLimitAt(knots[i], true);
            left[i] = payoffLimitAt(knots[i + 1], false);
        }

        // سربه‌سرهای داخل هر بازه (صفر یا تغییر علامت).
        var breakEvens = new List<decimal>();
        for (int i = 0; i < n; i++)
        {
            var ka = knots[i]; var va = right[i]; var kb = knots[i + 1]; var vb = left[i];
            if (va == 0) breakEvens.Add(ka);
            // Linear interpolation finds the zero crossing, which holds because the payoff is
            // piecewise linear between knots. Example: 100→−5 and 110→+5 gives 105. When vb is
            // zero, the sign differs and the crossing lands exactly on kb.
            if (Math.Sign(va) != Math.Sign(vb))
                breakEvens.Add(ka + (kb - ka) * (-va / (vb - va)));
        }
        // پرش علامت روی خود اعتصاب (left[i] > 0 و right[i+1] < 0) هم سربه‌سر است.
        for (int i = 0; i < n - 1; i++)
            if (left[i] > 0 && right[i + 1] < 0) breakEvens.Add(knots[i + 1]);
        // سربه‌سر بعد از آخرین اعتصاب روی شیب بالا.
        if (slopeAbove != 0m)
        {
            var xl = knots[^1]; var rl = payoffLimitAt(xl, true);
            if (rl != 0m)
            {
                // This extends the last value along the tail slope. Example: value −10 at 120 with
                // slope 2 gives 125. A root at or below the last knot is discarded.
                var y = xl - rl / slopeAbove;
                if (y > xl && (tailHorizon is not { } th || y <= th)) breakEvens.Add(y);
            }
        }
        var bps = breakEvens.Select(Round2).Distinct().OrderBy(r => r).ToList();

        // بیشینهٔ سود و زیان از حدهای دو طرف هر اعتصاب.
        {
            var pts = new List<decimal>(n * 2 + 1);
            for (int i = 0; i < n; i++) { pts.Add(right[i]); pts.Add(left[i]); }
            pts.Add(payoffLimitAt(knots[^1], true));
            // The horizon value counts toward the maxima only when it lies beyond the last knot.
            bool tailIncluded = tailHorizon is { } hz && hz > knots[^1];
            if (tailIncluded)
                pts.Add(payoffLimitAt(tailHorizon!.Value, true));
            // کران‌داری با شیب بالای بدون کارمزد سنجیده می‌شود.
            decimal boundShape = boundSlopeAbove ?? slopeAbove;
            // A positive upper slope means unbounded profit and a negative one means unbounded
            // loss, so that side becomes null. Both maxima are floored at zero.
            decimal? maxUp = boundShape > 0 ? null : Math.Max(0m, pts.Max());
            decimal? maxDown = boundShape < 0 ? null : Math.Max(0m, -pts.Min());
            var curve = BuildCurveFromPayoff(workspace, s => payoffLimitAt(s, true), knots, bps);
            decimal? rr = (maxUp is > 0 and var mp && maxDown is > 0 and var ml) ? Round2(mp / ml) : null;
            // The probe falls back to the lowest strike when spot is unknown. ActiveLegs is
            // non-empty here because the blockers ruled out an empty workspace.
            var pop = EstimateProbabilityOfProfit(s => payoffLimitAt(s, true), bps, callDeltaCurve, workspace.UnderlyingPrice > 0 ? workspace.UnderlyingPrice : workspace.ActiveLegs[0].Strike);
            string? caveat = null;
            if (maxDown is null) caveat = "زیان این ساختار سمت بالا کران‌دار نیست — یک پای فروش پوشش‌نداده دارد.";
            else if (maxUp is null)
                caveat = "سود این ساختار سمت بالا کران‌دار نیست.";
            else if (tailIncluded)
                caveat = $"کارمزد تسویه با قیمت پایه بالا می‌رود؛ حداکثر زیان خالص تا قیمت {tailHorizon!.Value.ToString("N0", CultureInfo.InvariantCulture)} حساب شده و بالاتر از آن کمی بیشتر می‌شود.";
            return baseMetrics with
            {
                MaxProfit = maxUp is { } mu ? Round2(mu) : null,
                MaxLoss = maxDown is { } md ? Round2(md) : null,
                LossAtZero = Round2(Math.Max(0m, -payoffLimitAt(0m, true))),
                BreakEvens = bps.Select(b => WithContext(b, workspace.UnderlyingPrice)).ToList(),
                RiskRewardRatio = rr,
                ProbabilityOfProfit = pop,
                SlopeAbove = slopeAbove,
                SlopeBelow = slopeBelow,
                Curve = curve,
                IsPayoffValid = true,
                Caveat = caveat,
                Fee = fee
            };
        }
    }

    /// <summary>
    /// تخمین احتمال سود از دلتاهای call بازار: دلتای call در هر قیمت تقریب احتمال
    /// بالاتر رفتن پایه از آن است؛ احتمال بازه‌هایی که سود مثبت دارند جمع می‌شود.
    /// null ⇒ دادهٔ بازار کافی نیست.
    /// </summary>
    public static decimal? EstimateProbabilityOfProfit(
        Func<decimal, decimal> payoffAt, IReadOnlyList<decimal> breakEvens,
        IReadOnlyList<(decimal Strike, decimal CallDelta)>? callDeltaCurve, decimal probeSpot)
    {
        ArgumentNullException.ThrowIfNull(payoffAt);
        if (callDeltaCurve is null || callDeltaCurve.Count < 2)
            return null;   // نمودار بازار در دسترس نیست
        // Absolute values are clamped to [0,1] so that any sign convention the source uses is
        // tolerated. Points with strike ≤ 0 are dropped.
        var curve = callDeltaCurve.Where(kv => kv.Strike > 0)
            .OrderBy(kv => kv.Strike)
            .Select(kv => (kv.Strike, Delta: Math.Clamp(Math.Abs(kv.CallDelta), 0m, 1m))).ToList();

        // دلتای call در یک قیمت: درون‌یابی خطی میان دو اعتصاب مجاور.
        decimal Above(decimal price)
        {
            if (price <= curve[0].Strike) return curve[0].Delta;
            if (price >= curve[^1].Strike) return curve[^1].Delta;
            for (int i = 1; i < curve.Count; i++)
            {
                if (price <= curve[i].Strike)
                {
                    var (x0, v0) = curve[i - 1]; var (x1, v1) = curve[i];
                    if (x1 == x0) return v1;
                    return Math.Clamp(v0 + (v1 - v0) * (price - x0) / (x1 - x0), 0m, 1m);
                }
            }
            return curve[^1].Delta;
        }

        // This repeats the count check after filtering, since dropping non-positive strikes can
        // leave fewer than two points.
        if (curve.Count < 2) return null;
        if (breakEvens.Count == 0)
            return payoffAt(probeSpot) > 0 ? 1m : 0m;   // بدون سربه‌سر: سود یا زیان در همه‌جا
        var bps = breakEvens.OrderBy(b => b).ToList();
        decimal p = 0;
        // چپ پایین‌ترین کران.
        if (payoffAt(Math.Max(0m, bps[0] / 2)) > 0) p += 1 - Above(bps[0]);
        // داخل هر فاصله.
        for (int i = 0; i < bps.Count - 1; i++)
        {
            var mid = (bps[i] + bps[i + 1]) / 2;
            // The band probability is delta(lo) − delta(hi), floored at zero in case the market
            // curve is not monotone.
            if (payoffAt(mid) > 0) p += Math.Max(0m, Above(bps[i]) - Above(bps[i + 1]));
        }
        // راست آخرین کران.
        var last = bps[^1];
        // The region above the last break-even is sampled at 1.25·last + 1, so that the point
        // stays beyond the break-even even when last is 0.
        if (payoffAt(last * 1.25m + 1m) > 0) p += Above(last);
        return Math.Clamp(p, 0m, 1m);
    }

    /// <summary>نقاط شکست منحنی: صفر و اعتصاب‌های پاها.</summary>
    private static IReadOnlyList<decimal> KnotsOf(IReadOnlyList<OptionWorkspaceLeg> legs)
    {
        // Zero is always a knot, so loss at zero price and the lower tail are covered. SortedSet
        // removes duplicate strikes.
        var set = new SortedSet<decimal> { 0m };
        foreach (var l in legs) set.Add(l.Strike);
        return set.ToList();
    }

    /// <summary>سربه‌سرها از مقادیر منحنی در نقاط شکست و شیب بعد از آخرین نقطه.</summary>
    private static IReadOnlyList<decimal> BreakEvens(IReadOnlyList<decimal> knots, IReadOnlyList<decimal> values, decimal slopeAbove)
    {
        var list = new List<decimal>();
        for (int i = 0; i < knots.Count; i++)
        {
            if (values[i] == 0) { list.Add(knots[i]); continue; }
            if (i == knots.Count - 1) break;
            var va = values[i]; var vb = values[i + 1];
            if (vb != 0 && Math.Sign(va) != Math.Sign(vb))
                list.Add(knots[i] + (knots[i + 1] - knots[i]) * (-va / (vb - va)));
        }
        if (slopeAbove != 0m)
        {
            var xl = knots[^1]; var vl = values[^1];
            if (vl != 0m)
            {
                var y = xl - vl / slopeAbove;
                if (y > xl) list.Add(y);
            }
        }
        return list.Select(Round2).Distinct().OrderBy(r => r).ToList();
    }

    private static OptionWorkspaceBreakEven WithContext(decimal price, decimal spot)
    {
        if (spot <= 0)
            return new OptionWorkspaceBreakEven(price, null, null);
        // Distance is given as a percentage of spot. Example: break-even 105 with spot 100 gives
        // 5.00. When spot is unknown, no side or distance is set.
        var dist = Round2((price - spot) / spot * 100m);
        var side = price > spot
            ? OptionBreakevenSide.Above
            : price < spot
                ? OptionBreakevenSide.Below
                : OptionBreakevenSide.At;
        return new OptionWorkspaceBreakEven(price, side, dist);
    }

    private static IReadOnlyList<OptionPayoffPoint> BuildCurveFromPayoff(
        OptionStrategyWorkspace workspace, Func<decimal, decimal> payoffAt,
        IReadOnlyList<decimal> knots, IReadOnlyList<decimal> breakEvens)
    {
        // پنجره: کمی دورتر از اعتصاب‌ها و قیمت پایه، و گسترش تا سربه‌سرها.
        var baseStrikes = workspace.ActiveLegs.Select(l => l.Strike).Distinct().OrderBy(s => s).ToList();
        if (baseStrikes.Count == 0) return Array.Empty<OptionPayoffPoint>();
        var low = Math.Min(baseStrikes[0], workspace.UnderlyingPrice > 0 ? workspace.UnderlyingPrice : baseStrikes[0]);
        var high = Math.Max(baseStrikes[^1], workspace.UnderlyingPrice > 0 ? workspace.UnderlyingPrice : baseStrikes[^1]);
        // Example: strikes 90–110 with spot 100 give a window of 76.5–126.5. Break-evens outside
        // the window widen it by half padding.
        var min = low * (1m - ChartPadding);
        var max = high * (1m + ChartPadding);
        foreach (var b in breakEvens)
        {
            if (b < min) min = b * (1m - ChartPadding / 2m);
            if (b > max) max = b * (1m + ChartPadding / 2m);
        }
        // Prices are never charted below zero.
        if (min < 0) min = 0;

        var xs = new SortedSet<decimal> { min, max };
        // Knots and break-evens inside the window are added so the chart shows every kink and zero
        // crossing exactly.
        foreach (var k in knots.Concat(breakEvens)) { if (k > min && k < max) xs.Add(k); }

        return xs.Select(x => new OptionPayoffPoint(x, Round2(payoffAt(x)))).ToList();
    }

    /// <summary>
    /// Away-from-zero rounding makes 0.125 become 0.13 and −0.125 become −0.13, instead of rounding
    /// to even.
    /// </summary>
    private static decimal Round2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
}
