/*
 * Runs an options scanner screen: it turns text filter fields into an OptionScanCriteria, fetches
 * tickers for each expiry in the chosen day window, runs OptionStrategyScanner.Scan on a
 * background thread and shows the ranked candidates as rows with payoff, budget and quote-age
 * details. ScanAsync is the main path. BuildCriteria validates the form and may throw
 * ArgumentException. The fetched tickers go into a feed keyed by expiry, and from that feed the
 * oldest quote time and the newest underlying price are taken. NewRow then wraps each candidate,
 * reading balance, venue need and display unit from injected callbacks. One
 * CancellationTokenSource is shared by ScanAsync and CancelScan, and each new scan cancels the one
 * before it. A sort change reorders the last result without rescanning, and a change of analysis
 * unit wipes all results.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// اسکنر ساختارهای نوشتنی — وِی‌ام
/// صفحهٔ «اسکنر»: چند ساختار را روی قیمت‌های بازار می‌گردد و
/// فرصت‌های پیدا شده را با هزینهٔ کامل (کارمزد حساب) نشان می‌دهد.
/// محاسبه روی رشتهٔ پس‌زمینه است؛ UI را قفل نمی‌کند و با لغو، کار درونی متوقف می‌شود.
/// </summary>
public sealed partial class OptionScannerViewModel : ViewModelBase
{
    /// <summary>
    /// Supplies the underlying, the analysis contracts and the unit conversion for tickers; its
    /// unit-change event clears every result here.
    /// </summary>
    private readonly OptionChainViewModel _chain;
    private readonly IOptionMarketDataService _optionData;
    /// <summary>
    /// Supplies FeePolicy, ContractSize and IsViewOnly for criteria and rows, and receives a chosen
    /// plan through LoadPlan.
    /// </summary>
    private readonly OptionStrategyBuilderViewModel _builder;
    private readonly IAppLogger? _logger;
    /// <summary>
    /// Injectable clocks; when not supplied, both fall back to the system UTC clock.
    /// </summary>
    private readonly Func<DateOnly> _today;
    private readonly Func<DateTime> _utcNow;
    /// <summary>
    /// Source for the scan in progress; ScanAsync replaces it at the start of each scan and
    /// CancelScan only signals it.
    /// </summary>
    private CancellationTokenSource? _scanCts;

    #region موجودی آزاد

    /// <summary>
    /// بودجهٔ آزاد — null یعنی «هنوز معتبر نیست».
    /// </summary>
    public Func<decimal?>? FreeBalance { get; set; }
    /// <summary>
    /// Read together with FreeBalance each time a row is built, so each row carries the values
    /// current at its creation.
    /// </summary>
    public Func<string?>? FreeBalanceStatus { get; set; }
    /// <summary>
    /// Awaited at the start of a scan, before any tickers are fetched; failures other than
    /// cancellation are swallowed so the scan continues with whatever FreeBalance then returns.
    /// </summary>
    public Func<CancellationToken, Task>? RefreshFreeBalanceAsync { get; set; }

    /// <summary>
    /// Maps a plan to a debit/credit pair, or to null; it is called once per row in NewRow.
    /// </summary>
    public Func<OptionStrategyPlan, (decimal Debit, decimal Credit)?>? VenueNeed { get; set; }

    /// <summary>
    /// Builds a row from a candidate and the callbacks' current values. The contract size is passed
    /// only when the builder is view-only and is null otherwise. ReSort calls this again, so
    /// reordering also refreshes the balance values.
    /// </summary>
    private OptionScanRow NewRow(OptionScanCandidate candidate, int rank)
    {
        var freeBalance = FreeBalance?.Invoke();
        var freeStatus = FreeBalanceStatus?.Invoke();
        var venueNeed = VenueNeed?.Invoke(candidate.Plan);

        return new OptionScanRow(candidate, rank, freeBalance, freeStatus, venueNeed, _builder.IsViewOnly ? _builder.ContractSize : null, _chain.AnalysisMoneyUnit);
    }

    /// <summary>
    /// Builds a single row for any plan outside a scan, with rank 0 and the spread and
    /// open-interest fields set to zero.
    /// </summary>
    public OptionScanRow MoneyRowFor(OptionStrategyPlan plan, OptionStrategyMetrics metrics)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(metrics);

        // Return on risk is MaxProfit / MaxLoss only when both are known and the loss is positive.
        // For example, profit 150 and loss 600 give 0.25. An unbounded or zero loss gives 0.
        var returnOnRisk = metrics.MaxProfit is { } mp && metrics.MaxLoss is { } ml && ml > 0m
            ? mp / ml : 0m;
        // Days are counted to the first entry of plan.Expiries: an expiry on day 120 with today on
        // day 113 gives 7, and an empty list gives 0.
        var earliest = plan.Expiries.Count > 0 ? plan.Expiries[0].DayNumber - _today().DayNumber : 0;
        return NewRow(new OptionScanCandidate
        {
            Plan = plan,
            Metrics = metrics,
            ReturnOnRisk = Math.Round(returnOnRisk, 4, MidpointRounding.AwayFromZero),
            WorstSpreadPercent = 0m,
            WorstOpenInterest = 0m,
            DaysToExpiry = earliest,
        }, 0);
    }

    /// <summary>
    /// These three flags show optional grid columns only when at least one row carries the matching
    /// value. They are computed on read, so RaiseRowsChanged must follow every change to Rows.
    /// </summary>
    public bool ShowsTargetColumns => Rows.Any(r => r.Candidate.ProfitAtTarget is not null);

    public bool ShowsBudgetColumn => Rows.Any(r => r.Candidate.BudgetConsumed is not null);

    public bool ShowsRangeColumns => Rows.Any(r => r.Candidate.Range is not null);

    /// <summary>
    /// Call after any change to Rows so that HasRows and the column flags are re-read by bindings.
    /// </summary>
    private void RaiseRowsChanged()
    {
        OnPropertyChanged(nameof(HasRows));
        OnPropertyChanged(nameof(ShowsTargetColumns));
        OnPropertyChanged(nameof(ShowsBudgetColumn));
        OnPropertyChanged(nameof(ShowsRangeColumns));

    }
    #endregion

    #region وضعیت صفحه
    private string _statusMessage = "";
    private string _statusColor = "#FF546E7A";
    /// <summary>
    /// The last accepted scan result. ReSort, SummaryText and EmptyExplanation read from it rather
    /// than from Rows.
    /// </summary>
    private OptionScanResult _lastResult = OptionScanResult.Empty;

    /// <summary>
    /// One toggle per family that can be scanned; only the toggles that are selected are sent in
    /// normal mode.
    /// </summary>
    public ObservableCollection<OptionScanFamilyToggle> Families { get; } = [];
    public ObservableCollection<OptionScanPreset> Presets { get; } = [];
    /// <summary>
    /// Filled in the constructor without RangeResult; EnableRange appends that option later.
    /// </summary>
    public ObservableCollection<OptionScanSortOption> SortOptions { get; } = [];

    #endregion

    #region معیارها
    /// <summary>
    /// Filters are held as raw text. An empty or unparseable value means either the default or off,
    /// depending on which parsing helper BuildCriteria applies to it.
    /// </summary>
    private string _minDte = "";
    private string _maxDte = "";
    private string _shortDeltaMin = "";
    private string _shortDeltaMax = "";
    private string _longDeltaMin = "";
    private string _longDeltaMax = "";
    private string _maxWidth = "";
    private string _minReturnOnRisk = "";
    private string _maxLossUsd = "";
    private string _minProbability = "";
    private string _minOpenInterest = "";
    private string _minVolume = "";
    private string _maxSpread = "";
    private string _maxLegging = "";
    private string _quantity = "";
    /// <summary>
    /// Off and Custom have no entry here; Custom is reached only by typing a target price, and Off
    /// by clicking the active option again.
    /// </summary>
    public ObservableCollection<OptionScanTargetOption> TargetOptions { get; } = new(
    [
        new(OptionScanTargetMode.VeryBearish, "خیلی نزولی", "هدف \u200E−۵٪ از قیمت فعلی"),
        new(OptionScanTargetMode.Bearish, "نزولی", "هدف \u200E−۳٪ از قیمت فعلی"),
        new(OptionScanTargetMode.Neutral, "خنثی", "هدف همان قیمت فعلی"),
        new(OptionScanTargetMode.Bullish, "صعودی", "هدف \u200E+۳٪ از قیمت فعلی"),
        new(OptionScanTargetMode.VeryBullish, "خیلی صعودی", "هدف \u200E+۵٪ از قیمت فعلی"),
        new(OptionScanTargetMode.Directional, "جهت\u200Cدار", "هدف = نقطهٔ بیشینهٔ سود هر ساختار"),
    ]);
    private string _targetPriceText = "";
    private string _maxBudgetText = "";
    private string _rangeFloorText = "";
    private string _rangeCeilingText = "";
    private string _rangeDaysText = "";
    /// <summary>
    /// One selectable entry per range view, each with its display label.
    /// </summary>
    public ObservableCollection<OptionScanRangeViewOption> RangeViewOptions { get; } = new(
    [
        new(OptionRangeView.StayInside, "سود بدترین نقطهٔ بازه"),
        new(OptionRangeView.MoveUp, "سود در سقف"),
        new(OptionRangeView.MoveDown, "سود در کف"),
        new(OptionRangeView.MoveEitherWay, "سود کمتر از دو سر"),
    ]);

    #endregion

    #region نتایج / ارزیابی
    public ObservableCollection<OptionScanRow> Rows { get; } = [];
    public ObservableCollection<OptionScanRejectionRow> Rejections { get; } = [];

    #endregion

    public OptionScannerViewModel(OptionChainViewModel chain,
        IOptionMarketDataService optionData, OptionStrategyBuilderViewModel builder,
        IAppLogger? logger = null, Func<DateOnly>? today = null, Func<DateTime>? utcNow = null)
    {
        _chain = chain ?? throw new ArgumentNullException(nameof(chain));
        // واحد نمایش عوض شود، اعداد قبلی دیگر تازه نیستند؛ نتایج پاک می‌شوند و دوباره باید اسکن کرد.
        _chain.AnalysisUnitChanged += (_) =>
        {
            // A running scan is signalled to stop before its rows are cleared.
            CancelScan();
            Rows.Clear();
            SelectedRow = null;
            _lastResult = OptionScanResult.Empty;
            State = OptionScanState.Idle;
            RaiseRowsChanged();
            RaiseSummary();
            SetStatus("واحد نمایش عوض شد؛ برای اعداد تازه دوباره اسکن کنید.", "#FF546E7A");
        };
        _optionData = optionData ?? throw new ArgumentNullException(nameof(optionData));
        _builder = builder ?? throw new ArgumentNullException(nameof(builder));
        _logger = logger;
        _today = today ?? (() => DateOnly.FromDateTime(DateTime.UtcNow));
        _utcNow = utcNow ?? (() => DateTime.UtcNow);

        // Every supported family gets a toggle, and the toggle starts selected only when the
        // family is in DefaultFamilies.
        foreach (var kind in OptionScanCriteria.SupportedFamilies)
        {
            Families.Add(new OptionScanFamilyToggle(OptionStrategyCatalog.Get(kind),
                OptionScanCriteria.DefaultFamilies.Contains(kind)));
        }
        foreach (var preset in OptionScanPreset.All) Presets.Add(preset);
        foreach (var sort in Enum.GetValues<OptionScanSort>())
        {
            // RangeResult is not offered up front; it is added only by EnableRange.
            if (sort == OptionScanSort.RangeResult) continue;
            SortOptions.Add(new OptionScanSortOption(sort, OptionStrategyScanner.SortLabel(sort)));
        }
        // The first remaining sort becomes both the shown sort and the remembered user sort, which
        // requires SortOptions to be non-empty at this point.
        _selectedSort = SortOptions[0];
        _userSort = _selectedSort.Sort;

        // Scan can run only while no scan is running, and Cancel only while one is.
        ScanCommand = new AsyncRelayCommand(ScanAsync, () => !IsRunning);
        CancelCommand = new RelayCommand(_ => CancelScan(), _ => IsRunning);
        ApplyPresetCommand = new RelayCommand<OptionScanPreset>(ApplyPreset);
        LoadIntoBuilderCommand = new RelayCommand<OptionScanRow>(LoadIntoBuilder, r => r is not null);
        ResetCommand = new RelayCommand(_ => ResetFilters());
        SelectTargetModeCommand = new RelayCommand(o =>
            SelectTargetMode(o as OptionScanTargetOption));
        SelectRangeViewCommand = new RelayCommand(o =>
            SelectRangeView(o as OptionScanRangeViewOption));
        // Runs last because ApplyCriteria looks up the default sort in SortOptions, which is
        // filled above.
        ResetFilters();
    }

    /// <summary>فقط ساختارهای تازه اضافه می‌شوند؛ ساختار موجود دست‌نخورده می‌ماند.</summary>
    public void AddFamilies(IEnumerable<OptionStrategyKind> kinds)
    {
        foreach (var kind in kinds)
        {
            // Kinds the scanner cannot handle and kinds already listed are skipped, so calling
            // this twice with the same kinds adds nothing.
            if (!OptionScanCriteria.CanScan(kind)) continue;
            if (Families.Any(f => f.Definition.Kind == kind)) continue;
            // خودکار فعال نمی‌شود — فعال‌سازی تصمیم کاربر است
            Families.Add(new OptionScanFamilyToggle(OptionStrategyCatalog.Get(kind), false));
        }
    }

    #region مرتب‌سازی و فیلترها
    /// <summary>
    /// _selectedSort is what the sort selector shows, and _userSort is the user's own choice, sent
    /// as SortBy. After a target or range scan the display switches to the forced sort while
    /// _userSort keeps the user's choice.
    /// </summary>
    private OptionScanSortOption? _selectedSort;
    private OptionScanSort _userSort;
    public OptionScanSortOption? SelectedSort
    {
        get => _selectedSort;
        set
        {
            // ScanAsync writes _selectedSort directly instead of using this setter, so displaying
            // a forced sort neither overwrites _userSort nor triggers a resort.
            if (!SetProperty(ref _selectedSort, value)) return;
            // انتخاب کاربر: دفعات بعد هم همین معیار می‌ماند
            if (value is not null) _userSort = value.Sort;
            // Only reorders the existing results; no new market data is fetched.
            if (HasRows) ReSort();
        }
    }

    /// <summary>
    /// Each setter goes through SetFilter, which stores null as an empty string.
    /// </summary>
    public string MinDte { get => _minDte; set => SetFilter(ref _minDte, value); }
    public string MaxDte { get => _maxDte; set => SetFilter(ref _maxDte, value); }
    public string ShortDeltaMin { get => _shortDeltaMin; set => SetFilter(ref _shortDeltaMin, value); }
    public string ShortDeltaMax { get => _shortDeltaMax; set => SetFilter(ref _shortDeltaMax, value); }
    public string LongDeltaMin { get => _longDeltaMin; set => SetFilter(ref _longDeltaMin, value); }
    public string LongDeltaMax { get => _longDeltaMax; set => SetFilter(ref _longDeltaMax, value); }
    public string MaxWidth { get => _maxWidth; set => SetFilter(ref _maxWidth, value); }
    public string MinReturnOnRisk { get => _minReturnOnRisk; set => SetFilter(ref _minReturnOnRisk, value); }
    public string MaxLossUsd { get => _maxLossUsd; set => SetFilter(ref _maxLossUsd, value); }
    public string MinProbability { get => _minProbability; set => SetFilter(ref _minProbability, value); }
    public string MinOpenInterest { get => _minOpenInterest; set => SetFilter(ref _minOpenInterest, value); }
    public string MinVolume { get => _minVolume; set => SetFilter(ref _minVolume, value); }
    public string MaxSpread { get => _maxSpread; set => SetFilter(ref _maxSpread, value); }
    public string MaxLeggingCost { get => _maxLegging; set => SetFilter(ref _maxLegging, value); }
    public string Quantity { get => _quantity; set => SetFilter(ref _quantity, value); }

    private OptionScanTargetMode _targetMode;
    public OptionScanTargetMode SelectedTargetMode
    {
        get => _targetMode;
        set
        {
            if (!SetProperty(ref _targetMode, value)) return;
            // Keeps each option's highlight in step with the mode. Off and Custom match no option,
            // so every option is cleared for them.
            foreach (var option in TargetOptions) option.IsSelected = option.Mode == value;
            OnPropertyChanged(nameof(IsCustomTarget));
        }
    }

    public bool IsCustomTarget => _targetMode == OptionScanTargetMode.Custom;

    public string TargetPriceText
    {
        get => _targetPriceText;
        set
        {
            SetFilter(ref _targetPriceText, value);
            // Typing a price switches the mode to Custom, and clearing the text switches it back
            // to Off. This keeps the mode and the text in step.
            SelectedTargetMode = string.IsNullOrWhiteSpace(_targetPriceText)
                ? OptionScanTargetMode.Off : OptionScanTargetMode.Custom;
        }
    }

    public string MaxBudgetText { get => _maxBudgetText; set => SetFilter(ref _maxBudgetText, value); }

    /// <summary>
    /// Clicking the active option turns targeting off, and clicking another option switches to it.
    /// Any typed price is cleared first.
    /// </summary>
    public void SelectTargetMode(OptionScanTargetOption? option)
    {
        if (option is null) return;
        // The mode is decided before the price text is cleared, because clearing the text resets
        // _targetMode to Off. For example, clicking Bullish while in Custom still ends in Bullish.
        var mode = _targetMode == option.Mode ? OptionScanTargetMode.Off : option.Mode;
        if (_targetPriceText.Length > 0) TargetPriceText = "";
        SelectedTargetMode = mode;
    }

    /// <summary>
    /// Starts false and is turned on only by EnableRange; nothing here turns it back off.
    /// </summary>
    public bool IsRangeAvailable { get; private set; } = false;

    /// <summary>
    /// Idempotent: the RangeResult sort option is appended at most once.
    /// </summary>
    public void EnableRange()
    {
        if (IsRangeAvailable) return;
        IsRangeAvailable = true;
        SortOptions.Add(new OptionScanSortOption(OptionScanSort.RangeResult,
            OptionStrategyScanner.SortLabel(OptionScanSort.RangeResult)));
        OnPropertyChanged(nameof(IsRangeAvailable));
    }
    private bool _rangeEnabled;
    public bool RangeEnabled
    {
        get => _rangeEnabled;
        // Setting true before EnableRange stores false, so range mode cannot be switched on while
        // it is unavailable.
        set => SetProperty(ref _rangeEnabled, value && IsRangeAvailable);
    }
    public string RangeFloorText { get => _rangeFloorText; set => SetFilter(ref _rangeFloorText, value); }
    public string RangeCeilingText { get => _rangeCeilingText; set => SetFilter(ref _rangeCeilingText, value); }
    public string RangeDaysText { get => _rangeDaysText; set => SetFilter(ref _rangeDaysText, value); }

    private OptionRangeView _rangeView;
    public OptionRangeView SelectedRangeView
    {
        get => _rangeView;
        set
        {
            // The option highlights are updated even when the value is unchanged.
            SetProperty(ref _rangeView, value);
            foreach (var option in RangeViewOptions) option.IsSelected = option.View == value;
        }
    }

    public RelayCommand SelectRangeViewCommand { get; }
    private void SelectRangeView(OptionScanRangeViewOption? option)
    {
        if (option is not null) SelectedRangeView = option.View;
    }

    /// <summary>بازهٔ هدف — خاموش ⇒ null. فعال ولی ناقص/واژگون ⇒ خطا.</summary>
    public OptionScanRange? BuildRange()
    {
        if (!_rangeEnabled) return null;
        // Floor and ceiling must be positive numbers. An empty field throws with a message that
        // names the field, and invalid text throws from StrictOptionalDec.
        var floor = StrictOptionalDec(RangeFloorText, "کف قیمت")
            ?? throw new ArgumentException("«کف قیمت» را وارد کنید.");
        var ceiling = StrictOptionalDec(RangeCeilingText, "سقف قیمت")
            ?? throw new ArgumentException("«سقف قیمت» را وارد کنید.");
        var daysText = RangeDaysText.Trim();
        // Days must parse as an integer of at least 1, using invariant culture: "0" and "1.5" both
        // throw.
        if (!int.TryParse(daysText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var days) || days < 1)
            throw new ArgumentException($"«چند روز آینده» باید عدد درست ۱ یا بیشتر باشد، «{daysText}».");
        // Equal values are rejected too; floor 100 with ceiling 100 throws.
        if (ceiling <= floor)
            throw new ArgumentException("سقف قیمت باید بالاتر از کف باشد.");
        return new OptionScanRange(floor, ceiling, days, _rangeView);
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so the change notification names the
    /// public property rather than the field.
    /// </summary>
    private void SetFilter(ref string field, string? value, [CallerMemberName] string? name = null)
        => SetProperty(ref field, value ?? "", name);

    public void ResetFilters() => ApplyCriteria(new OptionScanCriteria());

    /// <summary>
    /// A preset only fills the form; the user still has to start the scan.
    /// </summary>
    private void ApplyPreset(OptionScanPreset? preset)
    {
        if (preset is null) return;
        ApplyCriteria(preset.Criteria);
        SetStatus($"پیش‌تنظیم «{preset.Name}» اعمال شد — دکمهٔ اسکن را بزنید.", "#FF546E7A");
    }

    /// <summary>
    /// The reverse of BuildCriteria: each field is written through its public setter so that every
    /// change is notified.
    /// </summary>
    private void ApplyCriteria(OptionScanCriteria c)
    {
        MinDte = Num(c.MinDaysToExpiry);
        MaxDte = Num(c.MaxDaysToExpiry);
        ShortDeltaMin = Num(c.ShortDeltaMin);
        ShortDeltaMax = Num(c.ShortDeltaMax);
        LongDeltaMin = Num(c.LongDeltaMin);
        LongDeltaMax = Num(c.LongDeltaMax);
        MaxWidth = Num(c.MaxWidthSteps);
        MinReturnOnRisk = Num(c.MinReturnOnRisk);
        MaxLossUsd = c.MaxLossUsd is { } mlu ? Num(mlu) : "";
        // Probability is shown as a percentage. For example, 0.65 shows as "65", and BuildCriteria
        // divides by 100 again. A value of zero shows as empty.
        MinProbability = c.MinProbabilityOfProfit > 0m ? Num(c.MinProbabilityOfProfit * 100m) : "";
        MinOpenInterest = Num(c.MinOpenInterest);
        MinVolume = c.MinVolume24h > 0m ? Num(c.MinVolume24h) : "";
        MaxSpread = Num(c.MaxSpreadPercent);
        MaxLeggingCost = c.MaxLeggingCostUsd is { } lc ? Num(lc) : "";
        Quantity = Num(c.Quantity);
        MaxBudgetText = c.MaxBudgetUsd is { } mb ? Num(mb) : "";
        // The price text is set before the mode, because the TargetPriceText setter switches the
        // mode to Custom or Off. The next statement then applies the criteria's own mode on top.
        TargetPriceText = c.TargetMode == OptionScanTargetMode.Custom && c.TargetPrice is { } tp ? Num(tp) : "";
        // A Custom mode with no price cannot be scanned, so it falls back to Off.
        SelectedTargetMode = c.TargetMode == OptionScanTargetMode.Custom && c.TargetPrice is null
            ? OptionScanTargetMode.Off : c.TargetMode;
        var families = c.Families ?? [];
        foreach (var f in Families) f.IsSelected = families.Contains(f.Definition.Kind);
        // If the requested sort is not offered, for example RangeResult before EnableRange, the
        // previous sort stays. The notification is raised in both cases.
        var sort = SortOptions.FirstOrDefault(s => s.Sort == c.SortBy);
        if (sort is not null) { _selectedSort = sort; _userSort = sort.Sort; }
        OnPropertyChanged(nameof(SelectedSort));
        // When range mode is unavailable, RangeEnabled stays false even if the criteria carry a
        // range, but the range fields are still filled.
        RangeEnabled = c.Range is not null;
        RangeFloorText = c.Range is { } rf ? Num(rf.Floor) : "";
        RangeCeilingText = c.Range is { } rc ? Num(rc.Ceiling) : "";
        RangeDaysText = c.Range is { } rd ? Num(rd.Days) : "";
        SelectedRangeView = c.Range?.View ?? OptionRangeView.StayInside;
    }

    /// <summary>
    /// Keeps at most four decimals, drops trailing zeros and uses invariant culture: 1.50m gives
    /// "1.5" and 3m gives "3".
    /// </summary>
    private static string Num(decimal v) => v.ToString("0.####", CultureInfo.InvariantCulture);
    private static string Num(int v) => v.ToString(CultureInfo.InvariantCulture);

    /// <summary>معیارهای کنونی فرم.</summary>
    public OptionScanCriteria BuildCriteria()
    {
        // Fallback values for numeric fields that are empty or do not parse.
        var defaults = new OptionScanCriteria();
        // Runs first, so an invalid range throws before the other fields are read.
        var range = BuildRange();
        if (range is not null)
        {
            // Range mode ignores the family toggles and the delta, return-on-risk and probability
            // filters, and it scans every listed family. The days field sets the expiry window, so
            // with Days = 7 the scan covers expiries from 1 to 7 days out. Sorting is forced to
            // RangeResult, and the evaluation cap is fixed at 60,000.
            return new OptionScanCriteria
            {
                Families = Families.Select(f => f.Definition.Kind).ToList(),
                MinDaysToExpiry = 1,
                MaxDaysToExpiry = range.Days,
                Range = range,
                MaxWidthSteps = Int(MaxWidth, defaults.MaxWidthSteps),
                MaxLossUsd = OptionalDec(MaxLossUsd),
                MinOpenInterest = Dec(MinOpenInterest, defaults.MinOpenInterest),
                MinVolume24h = OptionalDec(MinVolume) ?? 0m,
                MaxSpreadPercent = Dec(MaxSpread, defaults.MaxSpreadPercent),
                MaxLeggingCostUsd = OptionalDec(MaxLeggingCost),
                Quantity = Dec(Quantity, defaults.Quantity) * _builder.ContractSize,
                SortBy = OptionScanSort.RangeResult,
                TargetMode = OptionScanTargetMode.Off,
                MaxBudgetUsd = StrictOptionalDec(MaxBudgetText, "حداکثر بودجه"),
                MaxEvaluations = 60_000,
                FeePolicy = _builder.FeePolicy,
            };
        }
        // In normal mode, unparseable numbers fall back to the defaults, and optional limits that
        // are empty, zero or negative are off. The budget and a custom price throw on bad text
        // instead. The quantity field is multiplied by the builder's ContractSize: 2 with a size
        // of 0.1 sends 0.2.
        return new OptionScanCriteria
        {
            Families = Families.Where(f => f.IsSelected).Select(f => f.Definition.Kind).ToList(),
            MinDaysToExpiry = Int(MinDte, defaults.MinDaysToExpiry),
            MaxDaysToExpiry = Int(MaxDte, defaults.MaxDaysToExpiry),
            ShortDeltaMin = Dec(ShortDeltaMin, defaults.ShortDeltaMin),
            ShortDeltaMax = Dec(ShortDeltaMax, defaults.ShortDeltaMax),
            LongDeltaMin = Dec(LongDeltaMin, defaults.LongDeltaMin),
            LongDeltaMax = Dec(LongDeltaMax, defaults.LongDeltaMax),
            MaxWidthSteps = Int(MaxWidth, defaults.MaxWidthSteps),
            MinReturnOnRisk = Dec(MinReturnOnRisk, defaults.MinReturnOnRisk),
            MaxLossUsd = OptionalDec(MaxLossUsd),
            MinProbabilityOfProfit = (OptionalDec(MinProbability) ?? 0m) / 100m,
            MinOpenInterest = Dec(MinOpenInterest, defaults.MinOpenInterest),
            MinVolume24h = OptionalDec(MinVolume) ?? 0m,
            MaxSpreadPercent = Dec(MaxSpread, defaults.MaxSpreadPercent),
            MaxLeggingCostUsd = OptionalDec(MaxLeggingCost),
            Quantity = Dec(Quantity, defaults.Quantity) * _builder.ContractSize,
            SortBy = _userSort,
            TargetMode = _targetMode,
            TargetPrice = _targetMode == OptionScanTargetMode.Custom
                ? StrictOptionalDec(TargetPriceText, "قیمت هدف سفارشی") : null,
            MaxBudgetUsd = StrictOptionalDec(MaxBudgetText, "حداکثر بودجه"),
            FeePolicy = _builder.FeePolicy,
        };
    }

    /// <summary>
    /// Trims, then parses invariantly. Text that is not an integer returns the fallback, but
    /// negative numbers are accepted as typed.
    /// </summary>
    private static int Int(string s, int fallback)
    {
        return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
    }
    /// <summary>
    /// NumberStyles.Number with invariant culture accepts a sign, a decimal point and thousands
    /// separators: "1,000.5" gives 1000.5, and "abc" gives the fallback.
    /// </summary>
    private static decimal Dec(string s, decimal fallback)
    {
        return decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : fallback;
    }
    private static decimal? OptionalDec(string s)
    {
        // خالی=خاموش، صفر=خاموش، منفی=خاموش
        return decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) && v > 0m ? v : null;
    }

    /// <summary>خالی ⇒ خاموش(null)؛ پُر اما نامعتبر/نامثبت ⇒ خطا</summary>
    private static decimal? StrictOptionalDec(string s, string fieldName)
    {
        // Whitespace-only text counts as empty. "-3", "0" and "x" all throw with the field name
        // and the trimmed text.
        var trimmed = s.Trim();
        if (trimmed.Length == 0) return null;
        if (decimal.TryParse(trimmed, NumberStyles.Number, CultureInfo.InvariantCulture, out var v) && v > 0m)
            return v;
        throw new ArgumentException($"«{fieldName}» باید عددی بزرگ‌تر از صفر باشد یا خالی بماند، «{trimmed}».");
    }
    #endregion

    #region نما
    public bool HasRows => Rows.Count > 0;

    private OptionScanRow? _selectedRow;
    public OptionScanRow? SelectedRow
    {
        get => _selectedRow;
        set
        {
            if (!SetProperty(ref _selectedRow, value)) return;
            // HasSelection, the payoff chart and the legs text all derive from the selected row,
            // so they are notified together.
            OnPropertiesChanged(nameof(HasSelection), nameof(SelectedPayoff), nameof(SelectedLegsText));
        }
    }

    public bool HasSelection => _selectedRow is not null;
    public OptionPayoffChartData SelectedPayoff
        => _selectedRow?.PayoffData ?? OptionPayoffChartData.WithMessage("یک ردیف را انتخاب کنید");
    public string SelectedLegsText => _selectedRow?.LegsTooltip ?? "";

    private OptionScanState _state = OptionScanState.Idle;
    public OptionScanState State
    {
        get => _state;
        private set
        {
            if (!SetProperty(ref _state, value)) return;
            // Each of these flags compares against State, so changing State notifies all of them.
            OnPropertiesChanged(nameof(IsRunning), nameof(IsIdle), nameof(HasNoResults),
                nameof(ShowResults), nameof(HasFailed));
        }
    }

    public bool IsRunning => _state == OptionScanState.Running;
    public bool IsIdle => _state == OptionScanState.Idle;
    public bool HasNoResults => _state == OptionScanState.NoResults;
    public bool ShowResults => _state == OptionScanState.Results;
    public bool HasFailed => _state == OptionScanState.Failed;

    public string StatusMessage
    {
        get => _statusMessage;
        private set { if (SetProperty(ref _statusMessage, value)) OnPropertyChanged(nameof(HasStatusMessage)); }
    }
    public string StatusColor
    {
        // Stores the raw hex value but returns it mapped through ThemeColor.Fg, so the value read
        // can differ from the value set.
        get => ThemeColor.Fg(_statusColor);
        private set => SetProperty(ref _statusColor, value);
    }
    public bool HasStatusMessage => !string.IsNullOrEmpty(_statusMessage);

    /// <summary>
    /// Holds the oldest provider quote time, or this machine's time at the end of the fetch when no
    /// ticker had one, and is null outside a finished fetch. _snapshotUsesProviderTime chooses
    /// which tooltip applies.
    /// </summary>
    private DateTime? _snapshotObservedAtUtc;
    private bool _snapshotUsesProviderTime;
    public DateTime? SnapshotObservedAtUtc => _snapshotObservedAtUtc;
    public bool HasSnapshot => _snapshotObservedAtUtc is not null;
    /// <summary>
    /// Clamped at zero, so a quote time ahead of the local clock reads as 0 seconds.
    /// </summary>
    public double SnapshotAgeSeconds => _snapshotObservedAtUtc is { } observedAt
        ? Math.Max(0d, (UtcNow() - observedAt).TotalSeconds) : 0d;
    /// <summary>
    /// Fresh up to 15 seconds, stale above 15 and expired above 60. For example, 30 s is stale and
    /// 90 s is expired; the label and colours test expired first.
    /// </summary>
    public bool IsSnapshotStale => HasSnapshot && SnapshotAgeSeconds > FreshSnapshotWindow.TotalSeconds;
    public bool IsSnapshotExpired => HasSnapshot && SnapshotAgeSeconds > ExpiredSnapshotWindow.TotalSeconds;
    public string SnapshotFreshnessLabel
        => !HasSnapshot ? "بدون snapshot" : IsSnapshotExpired ? "منقضی" : IsSnapshotStale ? "کهنه" : "تازه";
    public string SnapshotFreshnessText
        => _snapshotObservedAtUtc is { } observedAt
            ? $"Snapshot {observedAt:HH:mm:ss} UTC · {SnapshotFreshnessLabel} · {FormatAge(SnapshotAgeSeconds)}"
            : "";
    public string SnapshotFreshnessColor
        => ThemeColor.Fg(IsSnapshotExpired ? "#FFB42318" : IsSnapshotStale ? "#FFB54708" : "#FF087A55");
    public string SnapshotFreshnessBackground
        => ThemeColor.Bg(IsSnapshotExpired ? "#FFFFE9E7" : IsSnapshotStale ? "#FFFFF3E0" : "#FFE7F6EF");

    public string SnapshotFreshnessTooltip => HasSnapshot
        ? _snapshotUsesProviderTime
            ? "عمر قدیمی‌ترین کوت استفاده‌شده در اسکن؛ زمان از provider/صرافی آمده است. برای اجرای معامله، نتیجهٔ کهنه را دوباره اسکن کنید."
            : "provider زمان کوت نداد؛ عمر از پایان دریافت قیمت‌ها روی این دستگاه محاسبه شده است. برای اجرای معامله، نتیجهٔ کهنه را دوباره اسکن کنید."
        : "";

    /// <summary>
    /// Age is computed when it is read and nothing here raises its change, so a caller must call
    /// this periodically for the label to advance.
    /// </summary>
    public void TickSnapshotAge() => RaiseSnapshotFreshness();

    private DateTime UtcNow()
    {
        // A clock that returns Local or Unspecified values is converted with ToUniversalTime,
        // which treats Unspecified as local, so subtracting UTC quote times stays consistent.
        var now = _utcNow();
        return now.Kind == DateTimeKind.Utc ? now : now.ToUniversalTime();
    }
    /// <summary>
    /// Floors the value: 0.4 gives the under-one-second text, 42.7 gives 42 seconds and 135 gives 2
    /// minutes.
    /// </summary>
    private static string FormatAge(double seconds)
    {
        if (seconds < 1) return "کمتر از ۱ ثانیه";
        if (seconds < 60) return $"{Math.Floor(seconds):0} ثانیه";
        return $"{Math.Floor(seconds / 60):0} دقیقه";
    }

    private void RaiseSnapshotFreshness() => OnPropertiesChanged(
        nameof(SnapshotAgeSeconds), nameof(IsSnapshotStale), nameof(IsSnapshotExpired),
        nameof(SnapshotFreshnessLabel), nameof(SnapshotFreshnessText), nameof(SnapshotFreshnessColor),
        nameof(SnapshotFreshnessBackground), nameof(SnapshotFreshnessTooltip));
    /// <summary>
    /// Counts expiries fetched against expiries planned; the text is empty while the total is 0.
    /// </summary>
    private int _progressExpiries;
    private int _totalExpiries;
    public string ProgressText => _totalExpiries == 0 ? "" : $"{_progressExpiries} از {_totalExpiries} سررسید";

    public string SummaryText
    {
        get
        {
            // Empty before any scan. After a scan, notes are appended when the list was cut short
            // or the evaluation cap was reached.
            if (_lastResult.Evaluated == 0 && Rows.Count == 0) return "";
            var text = $"{Rows.Count.ToString("N0", CultureInfo.InvariantCulture)} فرصت از " +
                       $"{_lastResult.Evaluated.ToString("N0", CultureInfo.InvariantCulture)} ترکیب بررسی‌شده";
            if (_lastResult.Truncated)
                text += $" · فهرست به {_lastResult.Candidates.Count} مورد بریده شد (کل قبولی‌ها: {_lastResult.Passed:N0})";
            if (_lastResult.HitEvaluationCap)
                text += " · به سقف ارزیابی خورد — بازه یا باند را تنگ‌تر کنید";
            return text;
        }
    }

    /// <summary>
    /// Derived from _lastResult, so it reflects the last accepted scan.
    /// </summary>
    public string EmptyExplanation => OptionStrategyScanner.ExplainEmpty(_lastResult);
    #endregion

    #region دستورها
    public AsyncRelayCommand ScanCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand<OptionScanPreset> ApplyPresetCommand { get; }
    public RelayCommand<OptionScanRow> LoadIntoBuilderCommand { get; }
    public RelayCommand ResetCommand { get; }
    public RelayCommand SelectTargetModeCommand { get; }

    /// <summary>درخواست رفتن به صفحهٔ سازنده.</summary>
    public event Action? BuilderRequested;

    public async Task ScanAsync(CancellationToken cancellationToken = default)
    {
        OptionScanCriteria criteria;
        // Input errors become a status message and the Idle state, and nothing is fetched.
        try { criteria = BuildCriteria(); }
        catch (ArgumentException ex) { SetStatus(ex.Message, "#FFC62828"); State = OptionScanState.Idle; return; }
        if (criteria.Families.Count == 0) { SetStatus("حداقل یک ساختار را انتخاب کنید.", "#FFE65100"); State = OptionScanState.Idle; return; }
        if (_chain.AnalysisContracts.Count == 0) { SetStatus("زنجیره هنوز بارگذاری نشده — از نوار بالا «بارگذاری زنجیره» را بزنید.", "#FFE65100"); State = OptionScanState.Idle; return; }
        // بودجه در اسکنر همواره با کارمزد واقعی چک می‌شود؛ نبودن کارمزد سخت خطاست
        if (criteria.MaxBudgetUsd is not null && _builder.FeePolicy is null)
        {
            SetStatus("نرخ کارمزد حساب هنوز نرسیده — بودجه با کارمزد قابل بررسی نیست؛ چند لحظه بعد دوباره.",
                "#FFC62828");
            State = OptionScanState.Idle;
            return;
        }

        // The previous scan is cancelled and disposed. The new source is linked, so it also
        // cancels when the caller's token does.
        _scanCts?.Cancel();
        _scanCts?.Dispose();
        _scanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var token = _scanCts.Token;

        // Old rows, rejections and snapshot data are cleared before the first await, so the screen
        // shows an empty running state.
        State = OptionScanState.Running;
        Rows.Clear();
        Rejections.Clear();
        SelectedRow = null;
        _snapshotObservedAtUtc = null;
        _snapshotUsesProviderTime = false;
        OnPropertyChanged(nameof(SnapshotObservedAtUtc));
        OnPropertyChanged(nameof(HasSnapshot));
        RaiseSnapshotFreshness();
        RaiseRowsChanged();
        SetStatus("در حال گرفتن تیک‌ها...", "#FF546E7A");
        // موجودی به‌روز — خطایش نادیده گرفته می‌شود و اسکن ادامه می‌یابد
        try
        {
            // The delegate is copied locally, so a concurrent reassignment cannot change it
            // between the null check and the call.
            var refreshBalance = RefreshFreeBalanceAsync;
            if (refreshBalance is not null)
            {
                try { await refreshBalance(token); }
                catch (Exception ex) when (ex is not OperationCanceledException) { }
            }
            var today = _today();
            var underlying = _chain.SelectedUnderlying;
            var contracts = _chain.AnalysisContracts;

            // Expiries are distinct, inside the inclusive day window and ascending. With today on
            // day 100 and a window of 1–7, days 101 through 107 are kept.
            var expiries = contracts.Select(c => c.AnalysisSymbol).Where(p => p is not null)
                .Select(p => p!.ExpiryDate).Distinct()
                .Where(e => e.DayNumber - today.DayNumber >= criteria.MinDaysToExpiry
                         && e.DayNumber - today.DayNumber <= criteria.MaxDaysToExpiry)
                .OrderBy(e => e).ToList();
            _totalExpiries = expiries.Count;
            _progressExpiries = 0;
            OnPropertyChanged(nameof(ProgressText));

            if (expiries.Count == 0)
            {
                _lastResult = OptionScanResult.Empty;
                State = OptionScanState.NoResults;
                SetStatus(criteria.Range is { } emptyRange ? NoExpiryInRangeText(contracts, today, emptyRange.Days)
                    : "هیچ سررسیدی داخل بازهٔ روزهای انتخابی نیست.", "#FFE65100");
                RaiseSummary();
                return;
            }

            // Expiries that return no tickers are left out of the feed; the rest are converted to
            // the analysis unit before scanning.
            var feed = new Dictionary<DateOnly, IReadOnlyList<OptionTickerDto>>();
            foreach (var expiry in expiries)
            {
                // Checked between requests, so a cancel stops the scan before the next fetch.
                token.ThrowIfCancellationRequested();
                var tickers = await _optionData.GetTickersAsync(underlying,
                    OptionSymbol.ToExpDate(expiry), token);
                if (tickers.Count > 0) feed[expiry] = _chain.ToAnalysisUnit(tickers);
                _progressExpiries++;
                OnPropertyChanged(nameof(ProgressText));
            }

            // زمان قیمت — قدیمی‌ترین کوت از همهٔ تیک‌ها
            var observed = feed.Values.SelectMany(x => x)
                .Select(t => t.ObservedAtUtc).Where(t => t is not null)
                .Select(t => t!.Value.Kind == DateTimeKind.Utc ? t.Value : t.Value.ToUniversalTime())
                .ToList();
            _snapshotUsesProviderTime = observed.Count > 0;
            _snapshotObservedAtUtc = _snapshotUsesProviderTime ? observed.Min() : UtcNow();
            OnPropertyChanged(nameof(SnapshotObservedAtUtc));
            OnPropertyChanged(nameof(HasSnapshot));
            RaiseSnapshotFreshness();

            // پایه از خودِ تیک‌های تازه
            var freshSpot = feed.Values.SelectMany(x => x)
                .Where(t => t.UnderlyingPrice > 0)
                .OrderByDescending(t => t.ObservedAtUtc ?? DateTime.MinValue)
                .Select(t => t.UnderlyingPrice).FirstOrDefault();
            if (freshSpot <= 0m)
            {
                State = OptionScanState.Idle;
                _lastResult = OptionScanResult.Empty;
                ClearScanMetadata();
                SetStatus("قیمت معتبر پایه در تیک‌ها پیدا نشد — هدف و بودجه قابل محاسبه نیستند؛ چند لحظه بعد دوباره.", "#FFC62828");
                RaiseSummary();
                return;
            }

            SetStatus("در حال گشتن ترکیب‌ها...", "#FF546E7A");

            // The combination search runs on the thread pool. The token is passed both to Task.Run
            // and to Scan, so work stops from inside as well.
            var result = await Task.Run(
                () => OptionStrategyScanner.Scan(underlying, contracts, feed, freshSpot, criteria, today, token),
                token);
            // If the selected underlying changed while the scan was running, compared
            // case-insensitively, the result is discarded and the scan metadata is cleared.
            if (!string.Equals(_chain.SelectedUnderlying, underlying, StringComparison.OrdinalIgnoreCase))
            {
                State = OptionScanState.Idle;
                _lastResult = OptionScanResult.Empty;
                ClearScanMetadata();
                SetStatus($"نردبان حین اسکن از {underlying} به {_chain.SelectedUnderlying} رفت — " +
                          "نتیجه دور ریخته شد؛ روی دارایی تازه دوباره اسکن بزنید.", "#FFE65100");
                RaiseSummary();
                return;
            }
            _lastResult = result;

            // Ranks start at 1 and follow the order the scanner returned.
            var rank = 1;
            foreach (var c in result.Candidates) Rows.Add(NewRow(c, rank++));
            // Rejection reasons are listed by descending count.
            foreach (var r in result.RejectionReasons.OrderByDescending(k => k.Value))
                Rejections.Add(new OptionScanRejectionRow(r.Key, r.Value));
            RaiseRowsChanged();
            RaiseSummary();
            // Range mode outranks target mode, which outranks the user's sort. Only the displayed
            // sort follows that choice; _userSort is left unchanged.
            var effectiveSort = criteria.RangeEnabled ? OptionScanSort.RangeResult
                : criteria.TargetEnabled ? OptionScanSort.ProfitAtTarget : _userSort;
            var displayedSort = SortOptions.FirstOrDefault(option => option.Sort == effectiveSort);
            if (displayedSort is not null)
            {
                _selectedSort = displayedSort;
                OnPropertyChanged(nameof(SelectedSort));
            }

            if (Rows.Count > 0)
            {
                State = OptionScanState.Results;
                // The top row is selected so its payoff chart shows at once.
                SelectedRow = Rows[0];
                SetStatus(criteria.Range is { } statusRange
                    ? BestInRangeText(Rows[0], statusRange, Rows.Count)
                    : $"{Rows.Count} فرصت پیدا شد — مرتب بر «{OptionStrategyScanner.SortLabel(effectiveSort)}».", "#FF2E7D32");
                _logger?.Info($"[OPTION-SCAN] {Rows.Count} نتیجه از {result.Evaluated} ترکیب · {underlying} · مرتب بر {effectiveSort}");
            }
            else
            {
                State = OptionScanState.NoResults;
                SetStatus(criteria.RangeEnabled ? "در این بازه هیچ ساختار کران‌داری سود نمی‌دهد؛ بازه، روزها یا نگاه را عوض کنید."
                    : "هیچ ترکیبی از فیلترها نگذشت.", "#FFE65100");
            }
        }
        catch (OperationCanceledException)
        {
            // Rows added before the cancellation stay visible in the Results state; otherwise the
            // screen returns to Idle.
            State = Rows.Count > 0 ? OptionScanState.Results : OptionScanState.Idle;
            SetStatus("اسکن لغو شد.", "#FFE65100");
        }
        catch (Exception ex)
        {
            // Any other failure is logged and shown as the Failed state with the exception
            // message.
            _logger?.Error($"[OPTION-SCAN] {ex.Message}", ex);
            State = OptionScanState.Failed;
            SetStatus($"خطا در اسکن: {ex.Message}", "#FFC62828");
        }
    }

    /// <summary>
    /// Only signals the token; the cancellation handling in ScanAsync sets the final state and
    /// message.
    /// </summary>
    public void CancelScan() => _scanCts?.Cancel();

    internal static string NoExpiryInRangeText(IEnumerable<OptionInstrumentDto> contracts, DateOnly today, int days)
    {
        // Finds the nearest expiry at least one day out, or 0 when there is none. For example,
        // days 7 with a nearest expiry 12 days out yields the longer message with 12.
        var nearest = contracts.Select(c => c.AnalysisSymbol)
            .Where(p => p is not null && p.ExpiryDate.DayNumber - today.DayNumber >= 1)
            .Select(p => p!.ExpiryDate.DayNumber - today.DayNumber)
            .DefaultIfEmpty(0).Min();
        return nearest <= 0
            ? $"در {days} روز آینده سررسیدی نیست."
            : $"در {days} روز آینده سررسیدی نیست؛ نزدیک‌ترین سررسید {nearest} روز دیگر است.";
    }

    internal static string BestInRangeText(OptionScanRow best, OptionScanRange range, int count)
    {
        var outcome = best.Candidate.Range;
        var name = best.Candidate.Plan.Definition.PersianName;
        // The score uses two decimals with invariant culture, or a dash when the candidate has no
        // range outcome. The surrounding bidi marks keep the number's direction inside the
        // right-to-left text.
        var score = outcome is null ? "—" : outcome.Score.ToString("N2", CultureInfo.InvariantCulture);
        return $"سودآورترین برای «{OptionScanRange.ViewLabel(range.View)}»: {name} " +
               $"({best.Candidate.DaysToExpiry} روز) با سود \u202A{score}\u202C در سررسید · {count} ساختار سودده.";
    }

    private void ReSort()
    {
        // Rows are rebuilt from _lastResult.Candidates rather than from Rows, and ranks are
        // renumbered from 1 in the new order.
        if (_lastResult.Candidates.Count == 0) return;
        var reordered = OptionStrategyScanner.Reorder(_lastResult.Candidates, SelectedSort!.Sort);
        Rows.Clear();
        foreach (var candidate in reordered)
            Rows.Add(NewRow(candidate, Rows.Count + 1));
        RaiseRowsChanged();
        SelectedRow = Rows.FirstOrDefault();
        SetStatus($"نتایج موجود مرتب شد — «{OptionStrategyScanner.SortLabel(SelectedSort.Sort)}».",
            "#FF546E7A");
    }

    private void LoadIntoBuilder(OptionScanRow? row)
    {
        if (row is null) return;
        var plan = row.Candidate.Plan;
        // The plan's kind, expiries, strikes and quantity are handed over; the event fires
        // afterwards so the builder is already filled when the screen changes.
        _builder.LoadPlan(plan.Definition.Kind, plan.Expiries, plan.Strikes, plan.Quantity);
        BuilderRequested?.Invoke();
        SetStatus($"«{plan.Definition.PersianName}» به صفحهٔ سازنده رفت.",
            "#FF2E7D32");
    }
    #endregion

    /// <summary>
    /// Summary, empty-result explanation and progress all read scan state, so they are refreshed
    /// together.
    /// </summary>
    private void RaiseSummary() => OnPropertiesChanged(nameof(SummaryText), nameof(EmptyExplanation), nameof(ProgressText));
    private void SetStatus(string message, string color)
    {
        // The colour is set before the message, so the message appears with its colour already in
        // place.
        StatusColor = color;
        StatusMessage = message;
    }

    /// <summary>
    /// Used when a result is discarded, so that no quote age or progress from the abandoned scan
    /// remains on screen.
    /// </summary>
    private void ClearScanMetadata()
    {
        _snapshotObservedAtUtc = null;
        _snapshotUsesProviderTime = false;
        _progressExpiries = 0;
        _totalExpiries = 0;
        OnPropertyChanged(nameof(SnapshotObservedAtUtc));
        OnPropertyChanged(nameof(HasSnapshot));
        RaiseSnapshotFreshness();
        OnPropertyChanged(nameof(ProgressText));
    }

    /// <summary>
    /// Age thresholds that separate fresh, stale and expired snapshots.
    /// </summary>
    internal static readonly TimeSpan FreshSnapshotWindow = TimeSpan.FromSeconds(15);
    internal static readonly TimeSpan ExpiredSnapshotWindow = TimeSpan.FromSeconds(60);
}
