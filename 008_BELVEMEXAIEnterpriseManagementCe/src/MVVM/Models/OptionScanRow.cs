/*
 * Turns one option scan candidate, plus optional account and venue figures, into the display
 * strings and colours for one row of the strategy-finding report. The constructor normalises its
 * inputs once into read-only fields, and every property is computed on read from them and from the
 * candidate's metrics and plan, so calls can come in any order. The money needed is chosen by
 * priority: the venue cost-plus-lock split, then the candidate's consumed budget, then a local
 * estimate from the metrics. A positive contract size switches the row into view-only mode, which
 * changes money formatting and quantity and hides the balance verdicts.
 */
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// یک ردیف از گزارش یافتن استراتژی — فقط داده‌های نمایشی، بدون رفتار.
/// </summary>
public sealed partial class OptionScanRow
{
    /// <summary>
    /// Optional arguments default to null and are cleaned here, so the properties only ever test
    /// for null instead of for bad values.
    /// </summary>
    public OptionScanRow(
        OptionScanCandidate candidate,
        int rank,
        decimal? freeBalance = null,
        string? balanceStatus = null,
        (decimal Cost, decimal Locked)? venueSplit = null,
        decimal? viewOnlyContractSize = null,  // بورس ایران: حجم نمایشی فقط به تعداد قرارداد
        string? moneyUnit = null)
    {
        // Zero or negative sizes become null, which means not view-only; with a size of 1000 and a
        // plan quantity of 5000, QuantityText shows ×5.
        _viewOnlyContractSize = viewOnlyContractSize is > 0 ? viewOnlyContractSize : null;
        _moneyUnit = moneyUnit;
        Candidate = candidate;
        Rank = rank;
        // A negative balance is treated as unread (null), while zero is kept so ShareOfFreeText
        // can report a zero balance.
        FreeBalance = freeBalance is >= 0 ? freeBalance : null;
        _balanceStatus = balanceStatus;
        // A split whose cost and lock sum to zero is dropped so CapitalNeeded falls back to the
        // budget or metrics; a split of (120, 380) is kept.
        _venueSplit = venueSplit is { } split && split.Cost + split.Locked > 0 ? split : null;
        // Cached sum of the split, 500 in the example above; it takes first priority in
        // CapitalNeeded and selects the venue wording in CapitalTooltip.
        _venueNeed = _venueSplit is { } vs ? vs.Cost + vs.Locked : null;
    }

    private readonly (decimal Cost, decimal Locked)? _venueSplit;
    private readonly string? _balanceStatus;  // چرا خوانده نشده فقط وقتی نشان داده می‌شود عدد نیست
    private readonly decimal? _viewOnlyContractSize;
    private readonly string? _moneyUnit;
    private readonly decimal? _venueNeed;

    /// <summary>The scanner passes a contract size only on a view-only desk.</summary>
    private bool IsViewOnly => _viewOnlyContractSize is not null;

    /// <summary>
    /// Gives one of three texts: the view-only note, an unread notice with the balance status in
    /// parentheses when one was given, or a label whose number comes from FreeBalanceValue.
    /// </summary>
    public string FreeBalanceText => IsViewOnly
        ? "حجم به تعداد قرارداد است. بورس ایران فقط نمایش است و حسابی خوانده نمی‌شود."
        :
        FreeBalance is null ? $"موجودی حساب خوانده نشده{(string.IsNullOrWhiteSpace(_balanceStatus) ? "" : $" ({_balanceStatus})")}" : "پول آزاد حساب شما:";
    public string FreeBalanceValue => FreeBalance is { } balance ? Money(balance) : string.Empty;
    /// <summary>
    /// Equality counts as affordable: a need of 500 against a balance of 500 yields the positive
    /// verdict.
    /// </summary>
    public string VerdictText => IsViewOnly ? ""
        : FreeBalance is { } balance && CapitalNeeded is { } need
        ? (need <= balance ? "✔ با پول آزاد شما قابل خرید است" : "✖ پول آزاد کافی نیست؛ برای این حجم پول بیشتری لازم است")
        : "معلوم نیست — اول موجودی باید خوانده شود (کارت «حساب» در تب تیکت تکی)";
    /// <summary>
    /// Uses the same need-versus-balance test as VerdictText, and a third, neutral colour when
    /// either figure is unknown.
    /// </summary>
    public string VerdictColor => FreeBalance is { } fb && CapitalNeeded is { } need
        ? ThemeColor.Fg(need <= fb ? "#FF2E7D32" : "#FFC62828")
        : ThemeColor.Fg("#FF546E7A");

    /// <summary>موجودی حساب — فقط از کارت حساب؛ نه وجه تضمین و نه پول ساختار.</summary>
    public decimal? FreeBalance { get; }

    /// <summary>مقداری که از حساب تا پایان لازم است: اول وجوه همان صرافی،
    /// بعد بودجهٔ موتور، و در نهایت تقریب محلی NetDebit/MaxLoss.</summary>
    public decimal? CapitalNeeded => _venueNeed ?? Candidate.BudgetConsumed ?? (M.IsCredit ? M.MaxLoss : Math.Abs(M.NetDebit));
    public string CapitalText => CapitalNeeded is { } c ? Money(c) : "—";
    /// <summary>
    /// Without a split, a credit structure costs nothing at entry, and a debit structure costs the
    /// absolute net debit.
    /// </summary>
    public decimal CostAmount => _venueSplit?.Cost ?? (M.IsCredit ? 0 : Math.Abs(M.NetDebit));
    /// <summary>
    /// Without a split, only a credit structure locks money, equal to MaxLoss or 0 when MaxLoss is
    /// missing.
    /// </summary>
    public decimal LockedAmount => _venueSplit?.Locked ?? (M.IsCredit ? M.MaxLoss ?? 0 : 0);
    public string CostLine => "هزینه: " + Ltr(Money(CostAmount));
    public string LockedLine => (IsViewOnly ? "وجه تضمین تقریبی: " : "قفل مارجین: ") + Ltr(Money(LockedAmount));
    public string TotalLine => CapitalNeeded is { } total ? "جمع: " + Ltr(Money(total)) : "جمع: —";

    /// <summary>پشت‌صحنه: شکل عمومی هزینه/قفل/جمع.</summary>
    public string MoneySplitTooltip
    {
        get
        {
            // The general explanation always appears; the venue-specific sentence is added only
            // when a split was supplied, and the money basis line always closes the tooltip.
            string shape = "هزینه = پولی که موقع ورود پرداخت می‌شود و از حساب می‌رود (خرید منهای فروش).\n"
                + "قفل مارجین = پولی که صرافی برای فروش‌ها کنار می‌گذارد؛ با بستن پوزیشن یا در سررسید آزاد می‌شود.\n"
                + "جمع = پولی که باید الان آزاد داشته باشید.";
            string per = _venueSplit is not null
                ? "\nدر بایننس هر فروش جدا از آپشن خریداری‌شده مارجین کامل می‌گیرد (برآورد با فرمول بایننس)."
                  : "";
            return shape + per + "\n" + MoneyBasisText;
        }
    }

    /// <summary>تمام مبالغ فقط برای حجم پایهٔ P.Quantity و همان واحد تسویه‌اند؛ بدون نرخ تبدیل آگاهانه نباید با موجودی تومانی مقایسه شوند.
    /// </summary>
    public string MoneyBasisText => "کل ساختار با حجم پایه " + QuantityText + " · واحد تسویه: " + MoneyUnit;

    /// <summary>پشت‌صحنه: توضیح چرایِ هر وجه. موجودی حساب عمداً در این جمع نیست.</summary>
    public string CapitalTooltip =>
        ((_venueNeed is not null
            ? "پول خریدها به‌اضافهٔ مارجین هر فروش: بایننس برای هر فروش جدا از آپشن خریداری‌شده مارجین کامل می‌گیرد (برآورد با فرمول بایننس)."
            : M.IsCredit
                ? "ساختار کردیتی: صرافی تقریباً به اندازهٔ حداکثر زیان مارجین قفل می‌کند (عدد دقیق را صرافی تعیین می‌کند)."
                : "ساختار دبیتی: همین مبلغ موقع ورود پرداخت می‌شود.")
          + (Candidate.BudgetConsumed is null ? " کارمزد ورود جدا است." : " کارمزد ورود حساب شده است.")) + " · " + MoneyBasisText;

    /// <summary>نسبت جمع به پول آزاد؛ تفسیر ریسک فقط وقتی ارائه می‌شود که موجودی واقعاً خوانده شده باشد.
    /// </summary>
    public string ShareOfFreeText => IsViewOnly ? ""
        : FreeBalance is <= 0
        ? "پول آزاد حساب صفر است"
        : FreeBalance is not { } fb || CapitalNeeded is not { } need
        ? "موجودی خوانده نشده"
        : ((need / fb) * 100).ToString((need / fb) * 100 < 1 ? "0.##" : "0.#",
            CultureInfo.InvariantCulture) + " درصد از پول آزاد";
    /// <summary>
    /// Need above balance gives the failure colour; need within balance but above 25% of a positive
    /// balance gives a warning colour, otherwise the pass colour. With a balance of 1000, a need of
    /// 300 warns and a need of 200 passes.
    /// </summary>
    public string ShareOfFreeColor => FreeBalance is { } fb && CapitalNeeded is { } need
        ? ThemeColor.Fg(need <= fb ? fb > 0 && need > fb * 0.25m ? "#FFEF6C00" : "#FF2E7D32" : "#FFC62828")
        : ThemeColor.Fg("#FF546E7A");

    /// <summary>تعداد تکرار غیررسمی = floor(موجودی‌زمان‌تز / پول لازم تکرار). فقط وقتی موجودی معتبر است.
    /// </summary>
    public string MaxSizeText
    {
        get
        {
            // The need ≤ 0 and quantity ≤ 0 guards keep the division below from dividing by zero
            // and avoid a meaningless size.
            if (IsViewOnly || FreeBalance is not { } fb || CapitalNeeded is not { } need || need <= 0 || P.Quantity <= 0) return "";
            // With a balance of 1000, a need of 300 and a plan quantity of 2, n is 3 and the text
            // reads ×6.
            decimal n = Math.Floor(fb / need);
            return n < 1 ? "پول آزاد کافی نیست" : "تا حجم " + Ltr("×" + (n * P.Quantity).ToString("0.####", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Wraps text in the Unicode left-to-right embedding and pop marks so amounts and units keep
    /// their order inside right-to-left Persian labels.
    /// </summary>
    private static string Ltr(string text) => "\u202A" + text + "\u202C";

    public OptionScanCandidate Candidate { get; }
    public int Rank { get; }

    /// <summary>
    /// Shorthand for the candidate's metrics, used by most money properties.
    /// </summary>
    private OptionStrategyMetrics M => Candidate.Metrics;
    /// <summary>
    /// Shorthand for the candidate's plan, the source of legs, quantity, expiries and settle coin.
    /// </summary>
    private OptionStrategyPlan P => Candidate.Plan;

    // ── نمایش ──────────────────────────────────────────────────────────────
    public string RankText => Rank.ToString(CultureInfo.InvariantCulture);
    public string StrategyName => P.Definition.PersianName;
    public string EnglishName => P.Definition.EnglishName;
    public string ThesisOutlookText => P.Definition.OutlookText;
    /// <summary>
    /// A missing profit-at-target gives false, so only a known value of zero or less marks the row.
    /// </summary>
    public bool MissesTarget => Candidate.ProfitAtTarget is <= 0;
    public string StrikesText => Candidate.StrikesText;
    public string ExpiryText => OptionSymbol.ToExpDate(P.Expiries[0]);
    public string DteText => $"{Candidate.DaysToExpiry} روز";
    public string WidthText => OptionSymbol.FormatStrike(Candidate.StrikeWidth);
    public string SettleCoin => P.SettleCoin;
    /// <summary>تعداد واقعی قراردادها = پایه تقسیم‌بر اندازهٔ قرارداد بازار (مثلاً ×۱ USDT / ×۱۰۰۰ ریال برای ایران).
    /// </summary>
    public string QuantityText => "×" + (_viewOnlyContractSize is { } contractSize ? (P.Quantity / contractSize) : P.Quantity).ToString("0.####", CultureInfo.InvariantCulture);
    /// <summary>
    /// An explicit unit from the constructor wins, then the settle coin, then a Persian placeholder
    /// for an unknown unit.
    /// </summary>
    private string MoneyUnit => _moneyUnit ?? (!string.IsNullOrWhiteSpace(SettleCoin) ? SettleCoin : "نامشخص");

    /// <summary>
    /// In view-only mode OptionNumberFormat.Whole formats the amount; otherwise it is shown with
    /// two decimals and invariant group separators, so 1234.5 becomes 1,234.50 followed by the
    /// unit.
    /// </summary>
    private string Money(decimal value) => (IsViewOnly
        ? OptionNumberFormat.Whole(value)
        : value.ToString("N2", CultureInfo.InvariantCulture)) + " " + MoneyUnit;

    /// <summary>
    /// The sign comes from IsCredit and the amount is always the absolute net debit, so the figure
    /// itself never carries a sign.
    /// </summary>
    public string NetText => (M.IsCredit ? "CR +" : "DR −") + Money(Math.Abs(M.NetDebit));
    public string NetColor =>
        M.IsCredit ? ThemeColor.Fg("#FF2E7D32") : ThemeColor.Fg("#FFC62828");

    public string NetTooltip => (M.IsCredit
        ? "CR = کردیت: موقع ورود این مبلغ را می‌گیرید (فروش‌ها گران‌تر از خریدها)."
        : "DR = دبیت: موقع ورود این مبلغ را می‌پردازید (خریدها گران‌تر از فروش‌ها).")
          + " این فقط پریمیوم است؛ مارجین در ستون «پول لازم» است. · " + MoneyBasisText;

    public string MaxProfitText => M.MaxProfit is { } p ? Money(p) : "—";
    public string MaxLossText => M.MaxLoss is { } l ? Money(l) : "—";
    /// <summary>
    /// A ratio of 1.5 reads 1.50×.
    /// </summary>
    public string ReturnOnRiskText => Candidate.ReturnOnRisk.ToString("0.00", CultureInfo.InvariantCulture) + "×";
    /// <summary>
    /// Probability is a fraction; 0.634 becomes ≈63%.
    /// </summary>
    public string ProbabilityText => Candidate.ProbabilityOfProfit is { } prob
        ? "≈" + (prob * 100).ToString("N0", CultureInfo.InvariantCulture) + "%"
        : "—";
    /// <summary>
    /// The sign is written separately from the absolute value, so −12.5 shows as ≈−12.50 plus the
    /// unit.
    /// </summary>
    public string ExpectedValueText => Candidate.ExpectedValue is { } ev
        ? "≈" + (ev >= 0 ? "+" : "−") + Money(Math.Abs(ev))
        : "—";
    public string ExpectedValueColor => Candidate.ExpectedValue is { } ev
        ? ThemeColor.Fg(ev >= 0 ? "#FF2E7D32" : "#FFC62828")
        : ThemeColor.Fg("#FF546E7A");
    /// <summary>
    /// Break-even prices are rounded to whole numbers and joined with a middle dot; an empty list
    /// shows a dash.
    /// </summary>
    public string BreakEvenText => M.BreakEvens.Count == 0
        ? "—"
        : string.Join(" · ", M.BreakEvens.Select(b => b.ToString("N0", CultureInfo.InvariantCulture)));

    public string NetDeltaText => OptionNumberFormat.Small(M.NetDelta);
    public string NetThetaText => OptionNumberFormat.Small(M.NetTheta);
    /// <summary>
    /// Formatted without a unit; LiquidityTooltip appends the settle coin after it.
    /// </summary>
    public string LeggingCostText => M.LeggingCostUsd.ToString("N2", CultureInfo.InvariantCulture);

    // هدف تحلیلگر: سود روشن در قیمت هدف + تذکر ضررده بودن در خود هدف.
    // وقتی هدف تنظیم شده باشد، رتبه‌بندی بر همین ستون انجام می‌شود.
    public string ProfitAtTargetText => Candidate.ProfitAtTarget is { } at
        ? (at >= 0 ? "+" : "−") + Money(Math.Abs(at))
        : "—";
    /// <summary>
    /// The distance and mismatch sentences are added only when a target distance exists or
    /// MissesTarget is true.
    /// </summary>
    public string ProfitAtTargetTooltip =>
        "سود/زیان اگر قیمت پایه به قیمت هدف برسد (ارزش در سررسید، بدون ارزش زمانی — فقط نگهداری تا سررسید). "
        + "وقتی هدف فعال باشد، رتبه‌بندی بر همین ستون است."
        + (Candidate.TargetDistancePercent is { } d
            ? $" فاصلهٔ هدف تا قیمت فعلی: {(d >= 0 ? "+" : "−")}{Math.Abs(d):0.##}%."
            : "")
        + (MissesTarget ? " این ساختار در قیمت هدف هم ضرر می‌دهد — با تز فعال ناسازگار است." : "");
    public string ProfitAtTargetColor => Candidate.ProfitAtTarget is { } v
        ? ThemeColor.Fg(v >= 0 ? "#FF2E7D32" : "#FFC62828")
        : ThemeColor.Fg("#FF546E7A");

    // گردش بدون پیش‌بینی: سود/زیان سررسیدِ همین ساختار در سه اندازهٔ روایت تحلیلگر (کف/سقف/بدترین درون بازه).
    private string RangeMoney(decimal? value) =>
        value is { } v ? (v >= 0 ? "+" : "−") + Money(Math.Abs(v)) : "—";
    /// <summary>
    /// Unlike ProfitAtTargetColor, an exact zero gets the neutral colour rather than the gain
    /// colour.
    /// </summary>
    private static string RangeColor(decimal? value) => value is { } v
        ? ThemeColor.Fg(v > 0 ? "#FF2E7D32" : v < 0 ? "#FFC62828" : "#FF546E7A")
        : ThemeColor.Fg("#FF546E7A");

    /// <summary>
    /// When the candidate has no range result, all four range columns show a dash in the neutral
    /// colour.
    /// </summary>
    public string RangeAtFloorText => RangeMoney(Candidate.Range?.AtFloor);
    public string RangeAtFloorColor => RangeColor(Candidate.Range?.AtFloor);
    public string RangeAtCeilingText => RangeMoney(Candidate.Range?.AtCeiling);
    public string RangeAtCeilingColor => RangeColor(Candidate.Range?.AtCeiling);
    public string RangeWorstText => RangeMoney(Candidate.Range?.Worst);
    public string RangeWorstColor => RangeColor(Candidate.Range?.Worst);
    public string RangeScoreText => RangeMoney(Candidate.Range?.Score);
    public string RangeScoreColor => RangeColor(Candidate.Range?.Score);
    /// <summary>
    /// Fees count as deducted only when a range exists and its FeesIncluded flag is true.
    /// </summary>
    public string RangeTooltip =>
        "سود یا زیان در سررسید اگر قیمت پایه داخل بازهٔ شما بماند. "
        + "بدون مدل و بدون ارزش زمانی: فقط نگهداری تا سررسید."
        + (Candidate.Range is { FeesIncluded: true } ? " کارمزد ورود کم شده است." : " کارمزد ورود در دسترس نبود و کم نشده است.");

    public string TargetDistanceText => Candidate.TargetDistancePercent is { } d
        ? (d >= 0 ? "+" : "−") + Math.Abs(d).ToString("0.##", CultureInfo.InvariantCulture) + "%"
        : "—";
    public string BudgetText => Candidate.BudgetConsumed is { } b ? Money(b) : "—";

    // ── اسپرد «بدترین خانه» و نشان نقدشوندگی ───────────────────────────────
    public string SpreadText => Candidate.WorstSpreadPercent.ToString("N1", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Inclusive thresholds: a worst spread of 4 is good, 10 is medium and 10.5 is bad.
    /// </summary>
    public string LiquidityBadge =>
        Candidate.WorstSpreadPercent <= 4m ? "خوب"
            : Candidate.WorstSpreadPercent <= 10m ? "متوسط"
            : "بد";

    public string LiquidityColor =>
        Candidate.WorstSpreadPercent <= 4m ? "#FF2E7D32"
            : Candidate.WorstSpreadPercent <= 10m ? "#FFE65100"
            : "#FFC62828";

    public string LiquidityTooltip =>
        $"بدترین اسپرد پاها: {SpreadText} · کمترین OI: {Candidate.WorstOpenInterest:N0} · "
        + $"هزینهٔ عبور از اسپرد: {LeggingCostText} {SettleCoin}";

    public string LegsTooltip
    {
        get
        {
            string outlook = ThesisOutlookText;
            string dist = Candidate.TargetDistancePercent is { } d
                ? $" · فاصله تا هدف: {(d >= 0 ? "+" : "−")}{Math.Abs(d):0.##}%"
                : "";
            // The first line holds the outlook, target distance and miss note; then each leg
            // follows on its own line as side, quantity, strike, type and premium.
            return "نگاه ساختار: " + outlook + dist + (MissesTarget ? " · در هدف ضررده" : "") + "\n"
                   + string.Join("\n", P.Legs.Select(l =>
                       $"{l.SideText} {l.Quantity.ToString("0.####", CultureInfo.InvariantCulture)}× {OptionNumberFormat.Strike(l.Strike)} {l.TypeText} @ {OptionNumberFormat.Premium(l.Premium)}"));
        }
    }

    /// <summary>سود/زیان سررسید برای استراتژی منتخبِ کاربر = همان منحنی و نقاط سربه‌سر محاسبهٔ استراتژی.</summary>
    public OptionPayoffChartData PayoffData
        => M is { IsPayoffValid: true, Curve.Count: >= 2 }
        ? new(M.Curve,
              // هر strike یک‌بار: ساختارهای چند-پایه‌ای دو پا دارند ولی یک strike شطرنجی همزمان.
              P.Legs.Select(l => l.Strike).Distinct().OrderBy(s => s).ToList(),
              M.BreakEvens, P.UnderlyingPrice, null)
        : OptionPayoffChartData.WithMessage("نموداری برای این ردیف نیست");
}
