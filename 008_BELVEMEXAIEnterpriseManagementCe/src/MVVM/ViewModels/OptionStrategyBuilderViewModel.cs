/*
 * Backs an options strategy builder screen: it keeps a searchable list of strategy definitions,
 * the selected strategy, order inputs (quantity, strike width, pricing), fee settings and scenario
 * controls. It turns the current metrics and plan into display text and colors. Input setters
 * normalize or clamp their values, and only on a real change do they raise the dependent property
 * names and call a rebuild step (RebuildSlots, RebuildPlan, AutoSuggestStrikes, Recompute,
 * RecomputeScenario or RefreshMatrix). The read-only properties are computed on every get from
 * _selectedStrategy, _metrics, _plan and _feePolicy, so they are only as current as the last
 * notification raised for them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.Library.Services.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

public sealed partial class OptionStrategyBuilderViewModel : ViewModelBase, IOptionStrikeDragTarget
{
    private readonly OptionChainViewModel _chain;
    private readonly IOptionMarketDataService _optionData;
    private readonly IMultiLegOptionExecutor _executor;
    private readonly IAppLogger? _logger;
    private readonly Dictionary<DateOnly, IReadOnlyList<OptionTickerDto>> _extraTickers = new();
    private bool _suppressRebuild;
    /// <summary>
    /// Set to true whenever the selected strategy changes, just before RebuildSlots runs, so that
    /// call sees a fresh selection.
    /// </summary>
    private bool _reseedWorkspace;
    private bool _isFreeform;
    /// <summary>
    /// Starts as an empty-underlying workspace so Workspace and the ActiveLegs check in
    /// ProjectionRiskFreeRate never see null.
    /// </summary>
    private OptionStrategyWorkspace _workspace = new() { Underlying = "" };
    private OptionStrategyDefinition? _selectedStrategy;
    /// <summary>
    /// Defaults to "1", so QuantityIsValid starts out true.
    /// </summary>
    private string _quantityText = "1";
    /// <summary>
    /// Starts at the lower bound of the 1–20 range that WidthSteps enforces.
    /// </summary>
    private int _widthSteps = 1;
    private OptionExecutionPricing _pricing = OptionExecutionPricing.Crossable;
    private OptionStrategyPlan? _plan;
    private OptionWorkspaceMetrics? _metrics;
    private bool _isExecuting;
    private string _statusMessage = "";
    private string _statusColor = "";
    /// <summary>
    /// Null means "at expiry": the ScenarioDays getter then falls back to ScenarioMaxDays.
    /// </summary>
    private double? _scenarioDays;
    /// <summary>
    /// Held as a fraction. IvMultiplierPercent divides by 100, so 150 is stored as 1.5.
    /// </summary>
    private double _ivMultiplier;
    private double _rangePercent;
    private bool _isMatrixVisible;
    private OptionPnlUnit _pnlUnit;
    private OptionMatrixPresentation? _matrixData;
    private OptionPayoffChartData? _payoffData;
    private bool _isViewOnly;
    private string? _scenarioCaveat;

    /// <summary>
    /// The full list. FilteredStrategies is rebuilt from it by ApplyFilter, so FilteredStrategies
    /// is always a subset in the same order.
    /// </summary>
    public ObservableCollection<OptionStrategyDefinition> Strategies { get; }

    /// <summary>فهرست فیلتر شده با جست\u200Cوجو</summary>
    public ObservableCollection<OptionStrategyDefinition> FilteredStrategies { get; }

    /// <summary>ساختارهای تازه بدون تکرار به فهرست اضافه می\u200Cشوند</summary>
    public void AddStrategies(IEnumerable<OptionStrategyDefinition> definitions)
    {
        // Duplicates are detected with Contains, that is, by the definition type's equality. A
        // definition already present is skipped, and order of first arrival is kept.
        foreach (OptionStrategyDefinition definition in definitions)
        {
            if (!Strategies.Contains(definition))
                Strategies.Add(definition);
        }
        // Refilters so new definitions appear at once if they match the current search text.
        ApplyFilter();
    }

    /// <summary>کوت سهم برای ساختارهایی که پای سهم دارند</summary>
    public Func<OptionStockQuote?>? StockQuoteSource { get; set; }

    public Func<string>? StockReasonSource { get; set; }

    /// <summary>عنوان ساختار کنونی؛ در نبود آن توصیف پیش\u200Cفرض به کار می\u200Cرود</summary>
    public Func<OptionStrategyWorkspace, string>? WorkspaceTitleSource { get; set; }

    /// <summary>نرخ بدون ریسک سالانه برای برآورد</summary>
    private double _projectionRiskFreeRate; // OptionProjection.Project's own default rate (0)
    public double ProjectionRiskFreeRate
    {
        get => _projectionRiskFreeRate;
        set
        {
            // An unchanged rate returns early, so setting the same value does not trigger a
            // recompute.
            if (_projectionRiskFreeRate == value) return;
            _projectionRiskFreeRate = value;
            // With no active legs there is nothing to project, so the recompute is skipped.
            if (_workspace.ActiveLegs.Count > 0)
                Recompute(); // با نرخ تازه بازمحاسبه می\u200Cشود
        }
    }

    public Func<OptionStrategyWorkspace, OptionEstimatedCurve?>? EstimatedCurveSource { get; set; }

    public Func<OptionWorkspaceLeg, OptionTickerDto, OptionWorkspaceLeg>? LegQuoteHook { get; set; }

    public Func<OptionStrategyDefinition, int, DateOnly?, decimal, string>? StrikeChoiceName { get; set; }

    /// <summary>
    /// Returns null when there is no definition or it has no stock leg; otherwise the result
    /// depends on StockQuoteSource, which may itself be unset.
    /// </summary>
    private OptionStockQuote? StockQuoteFor(OptionStrategyDefinition definition) =>
        definition?.Stock == null ? null : StockQuoteSource?.Invoke();

    private string _searchText = "";
    public string SearchText
    {
        get => _searchText;
        set
        {
            // Null is turned into "", so ApplyFilter can Trim without a null check.
            if (SetProperty(ref _searchText, value ?? ""))
                ApplyFilter();
        }
    }

    /// <summary>هنگام بازپر کردن فهرست فیلتر، پاک شدن خودکار انتخاب نادیده گرفته می\u200Cشود</summary>
    private bool _suppressSelectionClear;

    /// <summary>
    /// An empty or whitespace-only query keeps every strategy. Otherwise a strategy is kept if the
    /// query is a case-insensitive substring of any of its five text fields; for example "bull"
    /// keeps a definition whose EnglishName is "Bull Call Spread".
    /// </summary>
    private void ApplyFilter()
    {
        string q = _searchText.Trim();
        // Clearing and refilling the list can make a bound selector write null into
        // SelectedStrategy. The flag lets the setter ignore that null, so the chosen strategy and
        // its legs survive a search.
        _suppressSelectionClear = true;
        try
        {
            FilteredStrategies.Clear();
            foreach (OptionStrategyDefinition s in Strategies)
            {
                if (q.Length == 0
                    || s.PersianName.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || s.EnglishName.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || s.FamilyText.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || s.OutlookText.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || s.Structure.Contains(q, StringComparison.OrdinalIgnoreCase))
                {
                    FilteredStrategies.Add(s);
                }
            }
        }
        finally { _suppressSelectionClear = false; }

        // If the selection no longer matches the filter, it is kept but not re-announced.
        if (_selectedStrategy != null && FilteredStrategies.Contains(_selectedStrategy))
        {
            // انتخاب هنوز در فیلتر می\u200Cگنجد: فهرست دوباره آن را نشان دهد
            OnPropertyChanged(nameof(SelectedStrategy));
        }
    }

    /// <summary>ساختار ساده\u200Cی انتخاب\u200Cشده</summary>
    public OptionStrategyDefinition? SelectedStrategy
    {
        get => _selectedStrategy;
        set
        {
            if (value == null && _suppressSelectionClear)
                return; // پاک خودکار پس از فیلتر — ساختار بازسازی نشود
            // Only a real change resets the workspace; reassigning the same definition does
            // nothing.
            if (SetProperty(ref _selectedStrategy, value))
            {
                _reseedWorkspace = true;
                // Every display property derived from _selectedStrategy is raised here, because
                // none of them has its own backing field.
                OnPropertiesChanged(nameof(HasStrategy), nameof(StrategyTitle),
                    nameof(StrategyStructure), nameof(StrategyWhenToUse),
                    nameof(StrategyOutlookText), nameof(StrategyBadgeColor),
                    nameof(IsRiskDefinedText), nameof(IsRiskDefinedColor),
                    nameof(NeedsWidth));
                RebuildSlots();
            }
        }
    }

    public bool HasStrategy => _selectedStrategy != null;
    public string StrategyTitle => _selectedStrategy is null
        ? "ساختاری انتخاب نشده"
        : $"{_selectedStrategy.PersianName} — {_selectedStrategy.EnglishName}";
    public string StrategyStructure => _selectedStrategy?.Structure ?? "";
    public string StrategyWhenToUse => _selectedStrategy?.WhenToUse ?? "";
    public string StrategyOutlookText => _selectedStrategy?.OutlookText ?? "";
    /// <summary>
    /// A null strategy, or any outlook not listed, falls through to the grey default.
    /// </summary>
    public string StrategyBadgeColor => _selectedStrategy?.Outlook switch
    {
        OptionStrategyOutlook.Bullish => "#FF2E7D32",
        OptionStrategyOutlook.Bearish => "#FFC62828",
        OptionStrategyOutlook.Neutral => "#FF1565C0",
        OptionStrategyOutlook.Volatile => "#FF6A1B9A",
        _ => "#FF546E7A"
    };

    public string IsRiskDefinedText => _selectedStrategy is null
        ? ""
        : (_selectedStrategy.IsRiskDefinedByDesign ? "ریسک کران\u200Cدار" : "⚠ ریسک کران\u200Cناپذیر");
    /// <summary>
    /// Comparing with false means a null selection gets the green color; only a strategy explicitly
    /// not risk-defined turns red.
    /// </summary>
    public string IsRiskDefinedColor => _selectedStrategy?.IsRiskDefinedByDesign == false
        ? ThemeColor.Fg("#FFC62828")
        : ThemeColor.Fg("#FF2E7D32");

    /// <summary>
    /// A null selection counts as zero strikes, so width matters only for strategies with two or
    /// more strikes.
    /// </summary>
    public bool NeedsWidth => (_selectedStrategy?.StrikeCount ?? 0) > 1;

    /// <summary>ساختار کنونی</summary>
    public OptionStrategyWorkspace Workspace => _workspace;

    /// <summary>پاهای ساختار جداگانه ویرایش شده و دیگر به انتخاب نام ساده پایبند نیستند</summary>
    public bool IsFreeform => _isFreeform;
    /// <summary>
    /// Falls back to OptionWorkspaceLink.Describe when no title source is set or the source returns
    /// null.
    /// </summary>
    public string WorkspaceTitleText => WorkspaceTitleSource?.Invoke(_workspace)
        ?? OptionWorkspaceLink.Describe(_workspace);

    public string WorkspaceModeText => _isFreeform
        ? "پاهای این ساختار جداگانه ویرایش شده\u200Cاند؛ اجرای سفارش فقط برای ساختارهای پشتیبانی شده ممکن است."
        : "پاهای این ساختار از انتخاب\u200Cهای بالا ساخته شده\u200Cاند و با تغییر آن\u200Cها خودکار به روز می\u200Cشوند.";

    public ObservableCollection<OptionStrategyExpirySlot> ExpirySlots { get; }
    public ObservableCollection<OptionStrategyStrikeSlot> StrikeSlots { get; }

    public string QuantityText
    {
        get => _quantityText;
        set
        {
            if (SetProperty(ref _quantityText, value ?? ""))
            {
                OnPropertyChanged(nameof(QuantityIsValid));
                RebuildPlan();
            }
        }
    }

    /// <summary>
    /// Three-state result: null for blank text, true for a positive number under invariant culture,
    /// false otherwise. For example "1,000" parses as 1000 (true), while "0" and "abc" give false.
    /// </summary>
    public bool? QuantityIsValid => string.IsNullOrWhiteSpace(_quantityText)
        ? null
        : decimal.TryParse(_quantityText.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal q) && q > 0m;

    public int WidthSteps
    {
        get => _widthSteps;
        set
        {
            // Out-of-range input is pinned, so 25 becomes 20. Setting 25 and then 30 changes the
            // value only once, so strikes are re-suggested once.
            int clamped = Math.Clamp(value, 1, 20);
            if (SetProperty(ref _widthSteps, clamped))
                AutoSuggestStrikes();
        }
    }

    public OptionExecutionPricing Pricing
    {
        get => _pricing;
        set
        {
            if (SetProperty(ref _pricing, value))
            {
                OnPropertyChanged(nameof(IsCrossablePricing));
                OnPropertyChanged(nameof(IsMidPricing));
                RebuildPlan();
            }
        }
    }

    /// <summary>
    /// Works like a radio button: assigning false does nothing, and only true switches the pricing
    /// mode. The Pricing setter raises both flags.
    /// </summary>
    public bool IsCrossablePricing
    {
        get => _pricing == OptionExecutionPricing.Crossable;
        set { if (value) Pricing = OptionExecutionPricing.Crossable; }
    }

    public bool IsMidPricing
    {
        get => _pricing == OptionExecutionPricing.Mid;
        set { if (value) Pricing = OptionExecutionPricing.Mid; }
    }

    public OptionStrategyPlan? Plan { get => _plan; private set => SetProperty(ref _plan, value); }
    public OptionWorkspaceMetrics? Metrics { get => _metrics; private set => SetProperty(ref _metrics, value); }

    public ObservableCollection<OptionBuilderLegRow> LegRows { get; }
    public ObservableCollection<string> Problems { get; }

    public bool HasProblems => Problems.Count > 0;
    public bool HasLegs => LegRows.Count > 0;

    public OptionPayoffChartData? PayoffData
    {
        get => _payoffData;
        private set => SetProperty(ref _payoffData, value);
    }

    public event Action? PayoffChanged;

    public OptionMatrixPresentation? MatrixData
    {
        get => _matrixData;
        private set => SetProperty(ref _matrixData, value);
    }

    /// <summary>کارمزد تخمینی — با سفارش واقعی انجام\u200Cشده متفاوت است</summary>
    private OptionFeePolicy? _feePolicy;
    public OptionFeePolicy? FeePolicy
    {
        get => _feePolicy;
        set
        {
            // Any change of policy, including setting it to null, recomputes the metrics.
            if (SetProperty(ref _feePolicy, value))
                Recompute();
        }
    }

    private OptionFeeStyle _feeStyle = OptionFeeStyle.Taker;
    public OptionFeeStyle FeeStyle
    {
        get => _feeStyle;
        set
        {
            if (SetProperty(ref _feeStyle, value))
            {
                OnPropertyChanged(nameof(FeeStyleText));
                Recompute();
            }
        }
    }

    public string FeeStyleText =>
        _feeStyle == OptionFeeStyle.Taker ? "Taker" : "Maker";

    /// <summary>
    /// Without a fee policy the raw metrics are shown. With one, NetOfFees is used when present,
    /// else the raw metrics.
    /// </summary>
    public OptionWorkspaceMetrics? DisplayMetrics =>
        _feePolicy == null ? _metrics : _metrics?.NetOfFees ?? _metrics;

    public string MetricsBasisText
    {
        get {
            // Net figures are reported as shown only when a policy exists and its net-of-fees
            // metrics have a valid payoff.
            bool netDisplayed = _feePolicy is not null && _metrics?.NetOfFees is { IsPayoffValid: true };
            if (!netDisplayed) return "سنجه\u200Cهای سود/زیان: بدون کارمزد";
            // TakerFeeCap is a fraction formatted with "P2", so 0.0025 shows as a percent with two
            // decimals.
            return $"سنجه\u200Cهای سود/زیان: خالص پس از کارمزد تخمینی "
                   + $"({FeeStyleText}، سقف معامله {_feePolicy!.TakerFeeCap:P2} — حد بالایی)";
        }
    }

    public string EntryFeeText
    {
        get
        {
            var f = _metrics?.Fee;
            if (f is null) return "";
            // Once the fee is complete, EntryFees is taken to have a value.
            return f.IsComplete
                ? $"کارمزد ورود تخمینی ({FeeStyleText}): {Amount(f.EntryFees!.Value)}{Suffix}"
                : "کارمزد تخمینی: — (نرخ یا قیمت پایه در دسترس نیست)";
        }
    }

    public string NetAfterFeesText
    {
        get
        {
            var f = _metrics?.Fee;
            // The pattern needs a complete fee and a non-null NetDebitWithFees. A negative net is
            // a credit and is shown with "+", so -120 becomes "+" followed by the amount 120.
            if (f is not { IsComplete: true, NetDebitWithFees: { } net })
                return "";
            return (net < 0 ? "+" : "−") + Amount(Math.Abs(net)) + Suffix;
        }
    }

    public bool HasFeeInfo => _metrics?.Fee is not null;

    /// <summary>
    /// The caveat is shown only for an incomplete fee estimate; a complete one, or no fee, gives an
    /// empty string.
    /// </summary>
    public string FeeCaveatText =>
        _metrics?.Fee is { IsComplete: false } f ? f.Caveat ?? "" : "";

    /// <summary>
    /// Reported through the status line in orange instead of stopping the computation.
    /// </summary>
    public void NotifyFeePolicyUnavailable(string reason) =>
        SetStatus(reason, "#FFE65100");

    public bool IsMatrixVisible
    {
        get => _isMatrixVisible;
        set
        {
            if (SetProperty(ref _isMatrixVisible, value))
                OnPropertyChanged(nameof(IsGraphVisible));
        }
    }

    /// <summary>
    /// Always the inverse of IsMatrixVisible. The matrix setter raises both names, so the two views
    /// swap.
    /// </summary>
    public bool IsGraphVisible => !_isMatrixVisible;

    public OptionPnlUnit PnlUnit
    {
        get => _pnlUnit;
        set
        {
            if (SetProperty(ref _pnlUnit, value))
            {
                OnPropertyChanged(nameof(PnlUnitLabel));
                RefreshMatrix();
            }
        }
    }

    /// <summary>
    /// The default case, dollar P&amp;L, also covers any unlisted unit.
    /// </summary>
    public string PnlUnitLabel => _pnlUnit switch
    {
        OptionPnlUnit.PercentOfCost => "٪ نسبت به پریمیوم",
        OptionPnlUnit.ContractValue => "ارزش قرارداد",
        OptionPnlUnit.PercentOfMaxRisk => "٪ از حداکثر ریسک",
        _ => "سود/زیان دلاری"
    };

    /// <summary>
    /// Lists every OptionPnlUnit value, in declaration order, for the unit picker.
    /// </summary>
    public IReadOnlyList<OptionPnlUnit> PnlUnitOptions { get; } = Enum.GetValues<OptionPnlUnit>();

    public double RangePercent
    {
        get => _rangePercent;
        set
        {
            // Pinned to 1–20, so 0.5 becomes 1 and 35 becomes 20; the matrix is refreshed only
            // when the pinned value differs.
            double v = Math.Clamp(value, 1d, 20d);
            if (SetProperty(ref _rangePercent, v))
                RefreshMatrix();
        }
    }

    public double IvMultiplierPercent
    {
        get => _ivMultiplier * 100d;
        set
        {
            // Pinned to 50–200 percent before dividing, so 250 is stored as 2.0. The scenario is
            // recomputed first, then the outputs are raised, then the matrix is rebuilt with the
            // new volatility.
            double v = Math.Clamp(value, 50d, 200d);
            if (SetProperty(ref _ivMultiplier, v / 100d))
            {
                OnPropertyChanged(nameof(IvMultiplierText));
                RecomputeScenario();
                RaiseOutputs();
                RefreshMatrix();
            }
        }
    }

    /// <summary>
    /// Up to two decimals in invariant format: 1.25 gives "×1.25" and 1.0 gives "×1".
    /// </summary>
    public string IvMultiplierText => "×" + _ivMultiplier.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Needs days left before the horizon and a valid payoff. Metrics whose payoff is not valid
    /// turn the scenario off.
    /// </summary>
    public bool IsScenarioAvailable => ScenarioMaxDays > 0 && _metrics is { IsPayoffValid: true };

    public double ScenarioMaxDays => DaysToHorizon();

    public double ScenarioDays
    {
        get => _scenarioDays ?? ScenarioMaxDays;
        set
        {
            // Pinned to between today and the horizon; with 30 days left, 45 becomes 30.
            double clamped = Math.Clamp(value, 0, ScenarioMaxDays);
            if (SetProperty(ref _scenarioDays, clamped))
            {
                OnPropertyChanged(nameof(ScenarioLabelText));
                RecomputeScenario();
                RaiseOutputs();
            }
        }
    }

    public string ScenarioLabelText
    {
        get
        {
            if (!IsScenarioAvailable)
                return "برای این بخش، سررسید باید در پیش باشد.";
            // Both values are rounded to whole days. With 30 days left, 30 picks the expiry text,
            // 0 picks the close-today text, and 12 shows the date 12 days ahead with 18 days
            // remaining.
            int maxDays = (int)Math.Round(ScenarioMaxDays);
            int days = (int)Math.Round(ScenarioDays);
            string date = Today.AddDays(days).ToString("d MMM", CultureInfo.InvariantCulture);
            if (days >= maxDays) return $"روز سررسید ({date}) — خط نقطه\u200Cچین، سود و زیان قطعی است";
            if (days <= 0) return $"اگر همین امروز ببندید ({maxDays} روز مانده) — خط بنفش، برآورد است";
            return $"اگر {days} روز دیگر ببندید ({date}، {maxDays - days} روز مانده) — خط بنفش، برآورد است";
        }
    }

    // ---------- نمایش اعداد ----------
    public string NetDebitText => _metrics is { } m
        ? (m.IsCredit ? "+" : "−") + Amount(Math.Abs(m.NetEntryCost)) + Suffix : "—";
    public string NetDebitLabel => _metrics is null ? "خالص"
        : _metrics.IsCredit ? "کردیت دریافتی" : "دبیت پرداختی";
    public string NetDebitColor => _metrics is { IsCredit: true }
        ? ThemeColor.Fg("#FF2E7D32")   // کردیت دریافت وجه (سبز)
        : ThemeColor.Fg("#FFC62828");  // دبیت پرداخت وجه (قرمز)

    /// <summary>
    /// A valid payoff with no MaxProfit means profit is unbounded. An invalid payoff, or no
    /// metrics, shows "—".
    /// </summary>
    public string MaxProfitText => DisplayMetrics is { IsPayoffValid: true, MaxProfit: { } p }
        ? Amount(p) + Suffix : DisplayMetrics?.IsPayoffValid == true ? "بی\u200Cکران" : "—";
    /// <summary>
    /// Metrics that exist but have an invalid payoff get the "unknown (multi-expiry)" text instead
    /// of "—".
    /// </summary>
    public string MaxLossText => DisplayMetrics is { IsPayoffValid: true, MaxLoss: { } l }
        ? Amount(l) + Suffix
        : DisplayMetrics?.IsPayoffValid == true ? "کران\u200Cناپذیر" : DisplayMetrics is null ? "—" : "نامشخص (چندسررسیدی)";
    /// <summary>
    /// Turns red only when the payoff is valid and the loss has no bound.
    /// </summary>
    public string MaxLossColor => DisplayMetrics is { IsPayoffValid: true, MaxLoss: null }
        ? ThemeColor.Fg("#FFC62828") : ThemeColor.Fg("#FF37474F");

    public string BreakEvenText
    {
        get
        {
            // Each break-even is rounded to the tick, printed without decimals and followed by its
            // signed distance from spot when known. With tick 50, a price of 1234 and 2.5% gives
            // "1250 (+2.5%)"; entries are joined with " · ".
            if (DisplayMetrics is not { IsPayoffValid: true } m || m.BreakEvens.Count == 0)
                return "—";
            decimal tick = DisplayTickSize;
            return string.Join(" · ", m.BreakEvens.Select(b =>
            {
                string price = RoundToTick(b.Price, tick).ToString("N0", CultureInfo.InvariantCulture);
                return b.PercentFromSpot is { } pct
                    ? $"{price} ({(pct >= 0m ? "+" : "")}{pct.ToString("0.##", CultureInfo.InvariantCulture)}%)"
                    : price;
            }));
        }
    }

    /// <summary>
    /// Takes the first positive tick size among the plan legs. With no plan or no such leg it is 0,
    /// which makes RoundToTick leave prices unchanged.
    /// </summary>
    private decimal DisplayTickSize =>
        _plan?.Legs.Select(l => l.TickSize).FirstOrDefault(t => t > 0m) ?? 0m;

    /// <summary>
    /// Midpoints round away from zero: 1225 with tick 50 is 24.5 ticks, which becomes 25, so 1250.
    /// </summary>
    internal static decimal RoundToTick(decimal price, decimal tick) =>
        tick > 0m ? Math.Round(price / tick, MidpointRounding.AwayFromZero) * tick : price;

    /// <summary>
    /// Two decimals against one, so a ratio of 2.5 reads "2.50 : 1".
    /// </summary>
    public string RiskRewardText => DisplayMetrics?.RiskRewardRatio is { } r
        ? r.ToString("0.00", CultureInfo.InvariantCulture) + " : 1"
        : "—";
    /// <summary>
    /// The probability is a fraction scaled to percent with no decimals, so 0.634 reads "≈63%".
    /// </summary>
    public string ProbabilityText => DisplayMetrics?.ProbabilityOfProfit is { } p
        ? "≈" + (p * 100m).ToString("N0", CultureInfo.InvariantCulture) + "%"
        : "—";

    /// <summary>
    /// In view-only mode delta, vega and theta use whole-number formatting, while gamma always uses
    /// the small-number format.
    /// </summary>
    public string NetDeltaText => _metrics is { } dm
        ? (IsViewOnly ? OptionNumberFormat.Whole(dm.NetDelta) : OptionNumberFormat.Small(dm.NetDelta)) : "—";
    public string NetGammaText => _metrics is { } gm ? OptionNumberFormat.Small(gm.NetGamma) : "—";
    public string NetVegaText => _metrics is { } vm
        ? (IsViewOnly ? OptionNumberFormat.Whole(vm.NetVega) : OptionNumberFormat.Small(vm.NetVega)) : "—";
    public string NetThetaText => _metrics is { } tm
        ? (IsViewOnly ? OptionNumberFormat.Whole(tm.NetTheta) : OptionNumberFormat.Small(tm.NetTheta)) : "—";

    /// <summary>
    /// Positive theta is green, negative is red, and zero or no metrics is grey.
    /// </summary>
    public string NetThetaColor => _metrics is { } tm2 && tm2.NetTheta != 0m
        ? (tm2.NetTheta > 0m ? ThemeColor.Fg("#FF2E7D32") : ThemeColor.Fg("#FFC62828"))
        : ThemeColor.Fg("#FF37474F");

    /// <summary>
    /// Shown only when the legging cost is above zero; zero or no metrics gives "—".
    /// </summary>
    public string LeggingCostText => _metrics is { LeggingCostUsd: > 0m } lm
        ? Amount(lm.LeggingCostUsd) + Suffix : "—";
}
