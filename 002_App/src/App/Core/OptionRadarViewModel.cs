/*
 * Drives a three-step question flow over an option chain, then scans the chain for matching
 * strategies. Picking an answer records the goal, outlook or risk and moves the step forward, and
 * answering the last step starts RunAsync. RunAsync asks OptionRadarAdvisor for strategy picks
 * before any market data is read. It then fetches tickers for each future expiry, builds a
 * symbol-to-quote map and a spot price, optionally refreshes a stock quote, and runs
 * OptionRadarScanner off the UI thread. The selected result row feeds the payoff chart, an order
 * basket built from the cached quotes, and the strategy builder, and chain changes cancel any
 * running scan and clear the rows.
 */
using App.OptionPayoff;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

namespace App.Core;

/// <summary>
/// Three-step wizard: the user picks a goal, a market outlook and how much loss they accept, then
/// the live option chain is scanned and the tradable strategies are listed with their payoff and
/// orders.
/// </summary>
internal sealed partial class OptionRadarViewModel : ViewModelBase
{
    private readonly OptionChainViewModel _chain;
    private readonly ITsetmcOptionMarketData _data;
    private readonly OptionStrategyBuilderViewModel _builder;
    /// <summary>
    /// Injected date source: only expiries strictly after this date are scanned.
    /// </summary>
    private readonly Func<DateOnly> _today;
    /// <summary>
    /// Clock passed to the greeks update in BuildWorkspace; the constructor falls back to the
    /// system UTC clock.
    /// </summary>
    private readonly Func<DateTime> _utcNow;
    /// <summary>
    /// Optional stock quote source; when null, picks that need a stock position never get a quote.
    /// </summary>
    private readonly OptionStockQuoteSource? _stockBook;

    /// <summary>
    /// Token source of the scan in flight; a new run or Invalidate cancels it, so an older scan
    /// stops at its next cancellation check.
    /// </summary>
    private CancellationTokenSource? _run;
    private RadarGoal? _goal;
    private RadarOutlook? _outlook;
    private RadarRisk? _risk;
    private CandidateRowView? _selected;
    private bool _isRunning;
    /// <summary>
    /// Starts at 1; the Step setter keeps it within 1 to 3.
    /// </summary>
    private int _step = 1;
    private string _status = Pick("نتیجه‌ای نیست.", "There is no result.");
    private string _adviceText = string.Empty;
    /// <summary>
    /// Latest quote per option symbol, matched case-insensitively; replaced by each scan and read
    /// by BuildWorkspace, and empty before the first scan.
    /// </summary>
    private Dictionary<string, OptionTickerDto> _quotes = new(StringComparer.OrdinalIgnoreCase);

    public OptionRadarViewModel(
        OptionChainViewModel chain,
        ITsetmcOptionMarketData data,
        OptionStrategyBuilderViewModel builder,
        Func<DateOnly> today,
        Func<DateTime>? utcNow = null,
        OptionStockQuoteSource? stockBook = null)
    {
        _utcNow = utcNow ?? (() => DateTime.UtcNow);
        _stockBook = stockBook;
        _chain = chain;
        _data = data;
        _builder = builder;
        _today = today;

        // Each choice carries its select callback, so a click reaches Select together with the
        // number of the step that owns the question.
        Goals = new ObservableCollection<RadarChoice<RadarGoal>>
        {
            new(RadarGoal.Income, Pick("درآمد از حق‌بیمه", "Income from premium"),
                Pick("بازار تغییر زیادی نمی‌کند و من می‌خواهم از این کندی پول بگیرم.",
                    "I expect the market to stay quiet and I want to be paid for that."),
                SelectGoal, Pick("قدیمی", "Old"), IconTone.Accent),
            new(RadarGoal.Hedging, Pick("سهم رایگان", "Free stock"),
                Pick("یا سهم بخرم یا بفروشم؛ پول هر کدام را همان‌جا بده.",
                    "I will buy or sell stock anyway; pay me for the choice."),
                SelectGoal, Pick("قدیمی", "Old"), IconTone.Accent),
            new(RadarGoal.CapitalGain, Pick("حدس جهت", "Guess a direction"),
                Pick("می‌دانم بازار یکی از دو طرف را می‌شکند و می‌خواهم همراه آن باشم.",
                    "I know the market breaks one way and I want to ride it."),
                SelectGoal, Pick("قدیمی", "Old"), IconTone.Accent)
        };
        Outlooks = new ObservableCollection<RadarChoice<RadarOutlook>>
        {
            new(RadarOutlook.Neutral, Pick("بازار آرام", "Quiet market"),
                Pick("بازار نزدیک همین‌جا می‌ماند و جابه‌جایی زیادی در کار نیست.",
                    "The market stays around here with little movement."),
                SelectOutlook, Pick("قدیمی", "Old"), IconTone.Up),
            new(RadarOutlook.Volatile, Pick("آماده صعود", "Ready to rise"),
                Pick("بازار احتمالاً کنار می‌ماند اما اگر شکست، باید بالا شکند.",
                    "The market likely stays put but, if it breaks, should break upward."),
                SelectOutlook, Pick("قدیمی", "Old"), IconTone.Up),
            new(RadarOutlook.Volatile, Pick("آماده افت", "Ready to fall"),
                Pick("بازار احتمالاً کنار می‌ماند اما اگر شکست، باید پایین بریزد.",
                    "The market likely stays put but, if it breaks, should break downward."),
                SelectOutlook, Pick("قدیمی", "Old"), IconTone.Down),
            new(RadarOutlook.MildBullish, Pick("کمی صعود", "A little up"),
                Pick("فکر می‌کنم بازار کمی بالا می‌رود.", "I think the market rises a little."),
                SelectOutlook, Pick("قدیمی", "Old"), IconTone.Down),
            new(RadarOutlook.MildBearish, Pick("کمی افت", "A little down"),
                Pick("فکر می‌کنم بازار کمی پایین می‌آید.", "I think the market falls a little."),
                SelectOutlook, Pick("قدیمی", "Old"), IconTone.Accent),
            new(RadarOutlook.StrongBullish, Pick("صعود شدید", "Strong rise"),
                Pick("فکر می‌کنم جهش رو به بالاست.", "I think the move is sharply up."),
                SelectOutlook, Pick("قدیمی", "Old"), IconTone.Accent),
            new(RadarOutlook.StrongBearish, Pick("افت شدید", "Strong fall"),
                Pick("فکر می‌کنم ریزش شدید در راه است.", "I think a sharp fall is coming."),
                SelectOutlook, Pick("قدیمی", "Old"), IconTone.Accent)
        };
        Risks = new ObservableCollection<RadarChoice<RadarRisk>>
        {
            new(RadarRisk.Aggressive, Pick("ریسک نامحدود قبول می‌کنم", "I accept unlimited risk"),
                Pick("سرمایه کم، همیشه برای خرید حق‌انتخاب تنها همین را دارید.",
                    "With little capital, this is the only thing you can always get."),
                SelectRisk, Pick("قدیمی", "Old"), IconTone.Accent),
            new(RadarRisk.Balanced, Pick("خروج با هزینه بیشتر قابل قبول است", "Paying to exit is acceptable"),
                Pick("برای محدود کردن ضرر، خروج هزینه دارد اما سقف در کار است.",
                    "Capping the loss costs something on exit, but the ceiling applies."),
                SelectRisk, Pick("قدیمی", "Old"), IconTone.Accent),
            new(RadarRisk.Conservative, Pick("حتماً ضرر محدود می‌خواهم", "I want the loss capped"),
                Pick("ضرر هرگز از مقدار مشخصی بیشتر نمی‌شود، هزینه‌اش را قبول می‌کنم.",
                    "The loss never exceeds a fixed amount, and I accept the cost."),
                SelectRisk, Pick("قدیمی", "Old"), IconTone.Accent)
        };

        // Next is enabled only below step 3 and once the current question is answered; for
        // example, on step 2 with no outlook chosen it stays disabled.
        NextCommand = new RelayCommand(_ => Step++, _ => _step < 3 && CanAdvance(_step));
        BackCommand = new RelayCommand(_ => Step--, _ => _step > 1);
        // Run is disabled while a scan is in flight; the IsRunning setter re-raises CanExecute
        // when this flips.
        RunCommand = new AsyncRelayCommand(RunAsync, () => !_isRunning);
        LoadIntoLabCommand = new RelayCommand(_ => LoadSelectedIntoLab(), _ => _selected is not null);
        // Both chain events and the property handler below go through Invalidate, which cancels
        // the scan and clears results with a message.
        _chain.AnalysisUnitChanged += _ => Invalidate(Pick("نماد پایه، افق و واحد معاملات عوض شد. نتایج را دوباره محاسبه کنید.",
            "The underlying, horizon or trading unit changed. Run the question again."));
        _chain.PropertyChanged += OnChainChanged;
    }

    public ObservableCollection<CandidateRowView> Rows { get; } = new();
    public ObservableCollection<RadarChoice<RadarGoal>> Goals { get; }
    public ObservableCollection<RadarChoice<RadarOutlook>> Outlooks { get; }
    public ObservableCollection<RadarChoice<RadarRisk>> Risks { get; }

    public RelayCommand NextCommand { get; }
    public RelayCommand BackCommand { get; }
    public AsyncRelayCommand RunCommand { get; }
    public RelayCommand LoadIntoLabCommand { get; }

    /// <summary>Send the chosen opportunity to the hand-built lab for inspection.</summary>
    public event Action? LabRequested;

    /// <summary>The step the user is on, 1 to 3.</summary>
    public int Step
    {
        get => _step;
        set
        {
            // Clamping makes Step++ on step 3 yield 3 again, so SetProperty reports no change and
            // the notifications below are skipped.
            if (!SetProperty(ref _step, Math.Clamp(value, 1, 3))) return;
            OnPropertiesChanged(nameof(StepText), nameof(Progress), nameof(IsStep1), nameof(IsStep2),
                nameof(IsStep3), nameof(StepCaption), nameof(StepQuestion));
            // Both commands' CanExecute read _step, so they must be re-evaluated on every step
            // change.
            NextCommand.RaiseCanExecuteChanged();
            BackCommand.RaiseCanExecuteChanged();
        }
    }

    public string StepText => Pick($"مرحله {_step} از ۳", $"Step {_step} of 3");
    /// <summary>
    /// Fraction of the flow done: 1/3, 2/3 or 1.
    /// </summary>
    public double Progress => _step / 3.0;
    public bool IsStep1 => _step == 1;
    public bool IsStep2 => _step == 2;
    public bool IsStep3 => _step == 3;

    public string StepCaption => _step switch
    {
        1 => Pick("۱) به بازار چه دیدی دارید؟", "1) What do you expect from the market?"),
        2 => Pick("۲) وضعیت فعلی بازار", "2) Current market state"),
        _ => Pick("۳) چقدر ضرر را می‌پذیرید؟", "3) How much loss do you accept?")
    };

    public string StepQuestion => _step switch
    {
        1 => Pick("بازار تا روز سررسید چه مسیری را طی می‌کند؟",
            "Where do you expect the market to go by expiry?"),
        2 => Pick("بازار الان چقدر حرکت کرده؟", "How much has the market been moving now?"),
        _ => Pick("از بازی پررسک یا کم‌نتیجه فاصله بگیرید", "Avoid risky or low-reward setups")
    };

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public string AdviceText
    {
        get => _adviceText;
        private set => SetProperty(ref _adviceText, value);
    }

    public bool IsRunning
    {
        get => _isRunning;
        private set
        {
            if (SetProperty(ref _isRunning, value))
                RunCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Rows does not raise a change for this property, so every place that clears or fills Rows
    /// raises HasRows by hand.
    /// </summary>
    public bool HasRows => Rows.Count > 0;

    public CandidateRowView? Selected
    {
        get => _selected;
        set
        {
            // On a real change, the payoff picture, HasSelection and the lab command are
            // refreshed; setting the same row again does nothing.
            if (!SetProperty(ref _selected, value)) return;
            OnPropertiesChanged(nameof(SelectedPayoff), nameof(HasSelection));
            LoadIntoLabCommand.RaiseCanExecuteChanged();
        }
    }

    public bool HasSelection => _selected is not null;

    /// <summary>Payoff picture of the chosen opportunity's legs.</summary>
    public OptionPayoffChartData SelectedPayoff =>
        _selected?.Row.PayoffData
        ?? OptionPayoffChartData.WithMessage(Pick("ردیف مورد نظر برای نمایش نمودار وجود ندارد.",
            "The selected result no longer has chart data."));

    /// <summary>The chosen opportunity as an order basket, for the export panel.</summary>
    public OptionStrategyWorkspace? SelectedWorkspace =>
        _selected is null ? null : BuildWorkspace(_selected.Candidate.Scan.Plan);

    /// <summary>
    /// An opportunity's legs as an order basket, each leg updated from its latest quote, with the
    /// plan's stock position carried over.
    /// </summary>
    internal OptionStrategyWorkspace BuildWorkspace(OptionStrategyPlan plan)
    {
        // Each AddLeg returns a new workspace, which replaces the local one, so legs are added in
        // plan order.
        var workspace = OptionStrategyWorkspace.Empty(plan.Underlying, plan.UnderlyingPrice);
        foreach (var leg in plan.Legs)
        {
            var work = OptionWorkspaceLeg.FromPlanLeg(leg);
            // Legs with no cached quote keep their plan values; quoted legs get greeks from the
            // quote, the plan's underlying price, the builder's risk-free rate and the clock.
            if (_quotes.TryGetValue(work.Symbol, out var quote))
                work = LegGreeksUpdater.UpdateLegGreeks(work, quote, plan.UnderlyingPrice,
                    _builder.ProjectionRiskFreeRate, _utcNow());
            workspace = workspace.AddLeg(work);
        }
        // Copies the finished basket with the plan's stock position set on it.
        return workspace with { Stock = plan.Stock };
    }

    private void Select<T>(RadarChoice<T> choice, IEnumerable<RadarChoice<T>> all,
        Action<T> apply, int step)
    {
        // Clears the flag on every other choice in the group; the picked choice's own flag is not
        // set here.
        foreach (var c in all)
            if (!ReferenceEquals(c, choice)) c.IsSelected = false;
        apply(choice.Value);
        NextCommand.RaiseCanExecuteChanged();
        RunCommand.RaiseCanExecuteChanged();
        // An answer to an earlier step, such as changing the goal while on step 3, is recorded but
        // neither moves the step nor starts a run.
        if (step != _step) return;
        // On steps 1 and 2 the flow advances; on step 3 a scan starts without being awaited, and
        // RunAsync handles its own errors.
        if (_step < 3) Step++;
        else if (RunCommand.CanExecute(null))
            _ = RunAsync();
    }

    /// <summary>The Persian text of a Persian/English pair: the desk is Persian.</summary>
    private static string Pick(string persian, string english) => persian;

    /// <summary>A step can be left forward once its question is answered.</summary>
    private bool CanAdvance(int step) => step switch
    {
        1 => _goal is not null,
        2 => _outlook is not null,
        _ => _risk is not null,
    };

    private void SelectGoal(RadarChoice<RadarGoal> choice) =>
        Select(choice, Goals, g => _goal = g, 1);

    private void SelectOutlook(RadarChoice<RadarOutlook> choice) =>
        Select(choice, Outlooks, o => _outlook = o, 2);

    private void SelectRisk(RadarChoice<RadarRisk> choice) =>
        Select(choice, Risks, r => _risk = r, 3);

    /// <summary>
    /// Cancels any running scan and clears rows and selection, but leaves the cached quotes and
    /// AdviceText as they are.
    /// </summary>
    private void Invalidate(string message)
    {
        _run?.Cancel();
        Rows.Clear();
        Selected = null;
        OnPropertyChanged(nameof(HasRows));
        Status = message;
    }

    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        // Returns without changing anything unless all three answers are present.
        if (_goal is not { } goal || _outlook is not { } outlook || _risk is not { } risk)
            return;

        // The earlier scan is cancelled first; the new source is linked to the caller's token, so
        // either one can cancel this run.
        _run?.Cancel();
        _run = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var ct = _run.Token;

        // Clearing happens before the advice check, so a rejected request never shows rows from an
        // earlier run.
        Rows.Clear();
        Selected = null;
        OnPropertyChanged(nameof(HasRows));

        // First, decide whether the user's request is even reasonable. A bad request gets a clear
        // "here is what the market allows" rather than an empty or misleading result, so this runs
        // before any market data is fetched.
        var advice = OptionRadarAdvisor.Advise(goal, outlook, risk);
        // Joins every pick's note with a marker telling whether it is the main suggestion or the
        // fallback; empty when there are no picks.
        AdviceText = advice.Picks.Count == 0
            ? string.Empty
            : Pick("نتیجه: ", "Result: ") +
              string.Join("، ", advice.Picks.Select(p => p.Note + (p.IsFirstChoice
                  ? Pick(" ← پیشنهاد اصلی", " ← main suggestion")
                  : Pick(" ← در صورت نبود گزینه قبل", " ← if the first is not available"))));

        if (advice.Picks.Count == 0)
        {
            Status = advice.Message
                     ?? Pick("با این تنظیمات، راهبردی برای پیشنهاد وجود ندارد.",
                         "There is no strategy to suggest with these settings.");
            return;
        }

        // Captured before any await so the result can be checked against the underlying still
        // selected once the scan finishes.
        var underlying = _chain.SelectedUnderlying;
        var contracts = _chain.AnalysisContracts;
        if (contracts.Count == 0)
        {
            Status = Pick("قرارداد برای بررسی وجود ندارد.", "There are no contracts to scan.");
            return;
        }

        IsRunning = true;
        Status = Pick("در حال خواندن قیمت‌های زنده و چیدن راهبردها…",
            "Reading live prices and building strategies…");

        try
        {
            var today = _today();
            // Distinct expiry dates of contracts that have an analysis symbol, later than today,
            // in ascending order; a contract expiring today is left out.
            var expiries = contracts
                .Select(c => c.AnalysisSymbol)
                .Where(s => s is not null)
                .Select(s => s!.ExpiryDate)
                .Distinct()
                .Where(d => d.DayNumber > today.DayNumber)
                .OrderBy(d => d)
                .ToList();

            var feed = new Dictionary<DateOnly, IReadOnlyList<OptionTickerDto>>();
            foreach (var expiry in expiries)
            {
                // Checked between fetches; ConfigureAwait(true) resumes on the calling context, so
                // _quotes, Rows and Status are updated there.
                ct.ThrowIfCancellationRequested();
                var rows = await _data
                    .GetTickersAsync(underlying, OptionSymbol.ToExpDate(expiry), ct)
                    .ConfigureAwait(true);
                // Expiries that return no tickers get no feed entry.
                if (rows.Count > 0)
                    feed[expiry] = _chain.ToAnalysisUnit(rows);
            }

            // A symbol seen under more than one expiry keeps its first ticker in the feed's
            // enumeration order.
            _quotes = feed.Values
                .SelectMany(rows => rows)
                .GroupBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Spot is the positive underlying price of the most recently observed ticker; tickers
            // without a timestamp sort last, and 0 results when none has a price.
            var spot = feed.Values.SelectMany(rows => rows)
                .Where(t => t.UnderlyingPrice > 0)
                .OrderByDescending(t => t.ObservedAtUtc ?? DateTime.MinValue)
                .Select(t => t.UnderlyingPrice)
                .FirstOrDefault();

            var size = _builder.ContractSize;

            // Free stock is not an option, so it needs the listing's own quote; the options feed
            // does not carry it.
            OptionStockQuote? stockQuote = null;
            // The stock quote is refreshed only when a source exists and at least one pick's
            // catalog entry has a stock part.
            if (_stockBook is not null && advice.Picks.Any(p => OptionStrategyCatalog.Find(p.Kind)?.Stock is not null))
            {
                await _stockBook.RefreshAsync(ct).ConfigureAwait(true);
                stockQuote = _stockBook.GetQuote();
            }

            Status = Pick("در حال ارزیابی نمونه‌گیری‌های تاریخی و سناریوها…",
                "Evaluating historical samples and scenarios…");
            // The scan runs on the thread pool with the same token, so cancellation can stop it
            // before it starts or from inside Scan.
            var result = await Task.Run(() => OptionRadarScanner.Scan(
                advice.Picks, underlying, contracts, feed, spot, size, today, ct,
                stockQuote), ct).ConfigureAwait(true);

            if (_chain.SelectedUnderlying != underlying)
                return; // the stock changed while scanning; results belong to the old one

            // Ranks are numbered from 1 in the order of the rows added below.
            var rank = 1;
            var candidates = FeatureGates.IsRadarBlocked()
                ? result.Top
                : Array.Empty<RadarCandidate>();
            foreach (var candidate in candidates)
                Rows.Add(new CandidateRowView(
                    candidate,
                    new OptionScanRow(candidate.Scan, rank++,
                        viewOnlyContractSize: size, moneyUnit: _chain.AnalysisMoneyUnit),
                    FormatMoney));

            OnPropertyChanged(nameof(HasRows));
            // Picks the first row, which refreshes the payoff picture; null when there are no
            // rows.
            Selected = Rows.FirstOrDefault();
            // The executable count comes from the scanner; with no rows, the scanner's message is
            // used when it gives one.
            Status = Rows.Count > 0
                ? Pick($"{Rows.Count} جای گزارش شده، {result.Executable} قابل معامله.",
                    $"{Rows.Count} reported, {result.Executable} tradable.")
                : result.Message ?? Pick("برای این جای گزارش شده، پیشنهاد قابل قبولی پیدا نشد.",
                    "No acceptable suggestion for this report.");

            // When free stock was asked for but no quote came back, say why rather than leaving
            // the user to wonder why it never appeared.
            if (stockQuote is null
                && _stockBook?.WhyNoQuote is { } reason
                && advice.Picks.Any(p => OptionStrategyCatalog.Find(p.Kind)?.Stock is not null))
                Status += Pick($"سهم رایگان در فهرست نیست: {reason}", $"Free stock is missing here: {reason}");
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation is swallowed without touching Status, so the message set by Invalidate
            // stays; any other failure is shown to the user here.
            Status = Pick($"خطا در اسکن: {ex.Message}", $"Scan error: {ex.Message}");
        }
        finally
        {
            // Re-enables Run after success, cancellation or error alike.
            IsRunning = false;
        }
    }

    /// <summary>
    /// Whole-number formatting with invariant grouping, e.g. 1234567.6 becomes "1,234,568" followed
    /// by a space and the unit; with no unit the trailing space remains.
    /// </summary>
    private string FormatMoney(decimal value) =>
        value.ToString("N0", CultureInfo.InvariantCulture) + " " +
        (_chain.AnalysisMoneyUnit ?? string.Empty);

    private void OnChainChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A change of the money unit or of the underlying clears the results here; the chain
        // raises AnalysisUnitChanged only for the money unit.
        if (e.PropertyName == nameof(OptionChainViewModel.AnalysisMoneyUnit))
            Invalidate(Pick("واحد نمایش پول تغییر کرد. نتایج را دوباره محاسبه کنید.",
                "The display money unit changed. Run the question again."));
        else if (e.PropertyName == nameof(OptionChainViewModel.SelectedUnderlying))
            Invalidate(Pick("نماد پایه، افق و واحد معاملات عوض شد. نتایج را دوباره محاسبه کنید.",
                "The underlying, horizon or trading unit changed. Run the question again."));
    }

    private void LoadSelectedIntoLab()
    {
        // Guards calls made without going through the command's CanExecute check.
        if (_selected is null) return;
        var plan = _selected.Candidate.Scan.Plan;
        // Only kind, expiries, strikes and quantity reach the builder; cached quotes and the stock
        // position are not passed.
        _builder.LoadPlan(plan.Definition.Kind, plan.Expiries, plan.Strikes, plan.Quantity);
        // Raised after loading so a listener can switch to the lab view.
        LabRequested?.Invoke();
    }
}
