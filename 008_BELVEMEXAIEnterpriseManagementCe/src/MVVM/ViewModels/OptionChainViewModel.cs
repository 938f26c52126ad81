/*
 * Holds the state of an option chain screen. It lists underlyings, and for the chosen one loads
 * contracts and IV rank, builds expiry chips, picks an expiry, then fetches that expiry's tickers
 * to build the strike ladder. Contracts and tickers stay in rials as received. RebuildAnalysis
 * restates them by AnalysisFactor into the analysis copies, and RebuildLadder formats the rows in
 * the shown unit. A ladder answer that lands, or tickers handed in through AdoptTickers, go
 * through SetTickers, which refreshes quote time, underlying price, both copies and the ladder.
 * After each await the loads compare the underlying they started with to the current selection,
 * and they drop an answer that no longer matches.
 */
using System.Collections.ObjectModel;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// The TSETMC option chain: underlyings, expiry rail and strike ladder (built by OptionChainBuilder),
/// plus the same contracts and tickers restated in the analysis unit (rial or toman) for the builder,
/// scanner and radar. Prices arrive in rials; ShowRial only changes the unit shown and analysed.
/// </summary>
public sealed class OptionChainViewModel : ViewModelBase
{
    private readonly ITsetmcOptionMarketData _data;
    private readonly IAppLogger? _logger;
    /// <summary>
    /// Injectable clock used for the quote age and the days left to each expiry; without one it
    /// reads DateTime.UtcNow.
    /// </summary>
    private readonly Func<DateTime> _utcNow;
    /// <summary>
    /// The raw contracts and tickers, in rials; the two analysis lists below are these rescaled by
    /// AnalysisFactor and are rebuilt whenever either the raw lists or the unit change.
    /// </summary>
    private IReadOnlyList<OptionInstrumentDto> _contracts = [];
    private IReadOnlyList<OptionTickerDto> _tickers = [];
    private IReadOnlyList<OptionInstrumentDto> _analysisContracts = [];
    private IReadOnlyList<OptionTickerDto> _analysisTickers = [];
    private TsetmcIvRankInfo? _ivRank;
    private string _selectedUnderlying = "";
    private DateOnly? _selectedExpiry;
    private bool _showRial;
    private decimal _underlyingPrice;
    private bool _isLoading;
    private string _statusMessage = "";
    /// <summary>
    /// Earliest observation time among the current tickers, so the age shown is that of the stalest
    /// quote; null when no ticker carries one.
    /// </summary>
    private DateTime? _quoteTimeUtc;
    private OptionStrikeRow? _atmRow;

    public OptionChainViewModel(ITsetmcOptionMarketData data, IAppLogger? logger = null, Func<DateTime>? utcNow = null)
    {
        _data = data ?? throw new ArgumentNullException(nameof(data));
        _logger = logger;
        _utcNow = utcNow ?? (() => DateTime.UtcNow);
    }

    public ObservableCollection<string> Underlyings { get; } = [];
    public ObservableCollection<OptionExpiryChip> ExpiryChips { get; } = [];
    public ObservableCollection<OptionStrikeRow> Strikes { get; } = [];

    /// <summary>The new factor over the old one, raised when the analysis unit changes (0.1 rial→toman, 10 back).</summary>
    public event Action<decimal>? AnalysisUnitChanged;

    /// <summary>Raised after every ladder answer (loaded or silently refreshed).</summary>
    public event Action? QuotesUpdated;

    /// <summary>Choosing another underlying loads its chain.</summary>
    public string SelectedUnderlying
    {
        get => _selectedUnderlying;
        // Null is stored as an empty string, which LoadChainAsync treats as nothing to load; the
        // load runs unawaited and reports its own errors through StatusMessage.
        set { if (SetProperty(ref _selectedUnderlying, value ?? "")) _ = LoadChainAsync(); }
    }

    /// <summary>The ladder's expiry; callers load the ladder after setting it.</summary>
    public DateOnly? SelectedExpiry
    {
        get => _selectedExpiry;
        set
        {
            if (!SetProperty(ref _selectedExpiry, value)) return;
            // Only chip highlighting follows here; the ladder is not refetched by this setter.
            foreach (var chip in ExpiryChips) chip.IsSelected = chip.Date == value;
        }
    }

    public bool ShowRial
    {
        get => _showRial;
        set
        {
            // The old factor is read before the change so the event can carry the ratio; the
            // analysis copies are rebuilt before it is raised, so a listener already finds
            // AnalysisContracts in the new unit.
            var old = AnalysisFactor;
            if (!SetProperty(ref _showRial, value)) return;
            RebuildAnalysis();
            RebuildLadder();
            OnPropertiesChanged(nameof(AnalysisFactor), nameof(AnalysisMoneyUnit), nameof(AnalysisUnderlyingPrice), nameof(IranDataLabel));
            AnalysisUnitChanged?.Invoke(AnalysisFactor / old);
        }
    }

    /// <summary>Underlying price in rials.</summary>
    public decimal UnderlyingPrice
    {
        get => _underlyingPrice;
        // AnalysisUnderlyingPrice is derived from this value, so its change is announced as well.
        private set { if (SetProperty(ref _underlyingPrice, value)) OnPropertyChanged(nameof(AnalysisUnderlyingPrice)); }
    }

    public bool IsLoading { get => _isLoading; private set => SetProperty(ref _isLoading, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    public OptionStrikeRow? AtmRow { get => _atmRow; private set => SetProperty(ref _atmRow, value); }

    /// <summary>Rial prices times this factor give analysis-unit prices.</summary>
    public decimal AnalysisFactor => _showRial ? 1m : 1m / TsetmcDisplayUnit.RialsPerToman;
    public string? AnalysisMoneyUnit => IranOptionPriceText.Unit(_showRial);
    public decimal AnalysisUnderlyingPrice => _underlyingPrice * AnalysisFactor;
    public IReadOnlyList<OptionInstrumentDto> AnalysisContracts => _analysisContracts;
    public IReadOnlyList<OptionTickerDto> AnalysisTickers => _analysisTickers;

    public IReadOnlyList<OptionTickerDto> ToAnalysisUnit(IReadOnlyList<OptionTickerDto> tickers) =>
        TsetmcDisplayUnit.Rescale(tickers, AnalysisFactor);

    /// <summary>A rial amount in the display unit.</summary>
    public string IranPrice(decimal rial) => IranOptionPriceText.Format(rial, _showRial);

    /// <summary>
    /// Built on every read from the source's last answer and the cached IV rank, so TickQuoteAge
    /// and SetTickers only have to announce it.
    /// </summary>
    public string IranDataLabel => IranOptionChainText.DataLabel(_data.LastAnswer, _showRial) + IranOptionChainText.IvRankText(_ivRank);

    /// <summary>No quote time known, or the source calls its answer stale.</summary>
    public bool IsQuoteUnreliable => _quoteTimeUtc is null || _data.LastAnswer?.Freshness == TsetmcFreshnessState.Stale;

    public string QuoteAgeText
    {
        get
        {
            // With clock skew a negative age is clamped to zero; 45 seconds gives the seconds text
            // with 45, 135 seconds gives Floor(135/60) = 2 in the minutes text.
            if (_quoteTimeUtc is not { } at) return "نامعلوم";
            var seconds = Math.Max(0d, (_utcNow() - at).TotalSeconds);
            return seconds < 60 ? $"{Math.Floor(seconds):0} ثانیه پیش" : $"{Math.Floor(seconds / 60):0} دقیقه پیش";
        }
    }

    /// <summary>Re-reads the quote age and the expiry day counts; an outside timer calls it.</summary>
    public void TickQuoteAge()
    {
        // Days to expiry depend on the current time, so each chip recomputes its count on every
        // tick.
        foreach (var chip in ExpiryChips) chip.RefreshDays();
        OnPropertiesChanged(nameof(QuoteAgeText), nameof(IsQuoteUnreliable), nameof(IranDataLabel));
    }

    public async Task LoadIranUnderlyingsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Errors other than cancellation end up in StatusMessage with the list left as cleared
            // or partly filled; a current selection still in the new list is kept.
            var list = await _data.GetUnderlyingsAsync(cancellationToken);
            Underlyings.Clear();
            foreach (var u in list) Underlyings.Add(u.Name);
            // The first underlying is taken without loading: the caller loads the chain once.
            if (!Underlyings.Contains(_selectedUnderlying) && Underlyings.Count > 0)
            {
                _selectedUnderlying = Underlyings[0];
                OnPropertyChanged(nameof(SelectedUnderlying));
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.Warning($"[OPTION-CHAIN] {ex.Message}");
            StatusMessage = ex.Message;
        }
    }

    /// <summary>Contracts and expiries of the selected underlying, then the ladder of the selected expiry.</summary>
    public async Task LoadChainAsync(CancellationToken cancellationToken = default)
    {
        // The underlying is captured so the checks after each await can tell that the selection
        // moved on during the fetch.
        var underlying = _selectedUnderlying;
        if (underlying.Length == 0) return;
        IsLoading = true;
        try
        {
            var contracts = await _data.GetChainAsync(underlying, cancellationToken);
            // A failed IV rank fetch does not fail the chain; the rank is only cleared, and the
            // label then shows no rank.
            try { _ivRank = await _data.GetIvRankAsync(underlying, cancellationToken); }
            catch (Exception ex) when (ex is not OperationCanceledException) { _ivRank = null; }
            // A newer selection arrived during the awaits; its own load fills the view, so this
            // answer is dropped before it touches any state.
            if (underlying != _selectedUnderlying) return;
            _contracts = contracts;
            RebuildAnalysis();
            var expiries = OptionChainBuilder.ExpiriesOf(contracts, IranOptionChainText.ReadContract);
            ExpiryChips.Clear();
            foreach (var d in expiries)
                ExpiryChips.Add(new OptionExpiryChip(d, e => TehranMarketClock.CalendarDaysLeft(e, _utcNow()), TsetmcJalali.Format));
            // The chosen expiry stays while listed; otherwise the nearest one not yet past.
            SelectedExpiry = _selectedExpiry is { } keep && expiries.Contains(keep) ? keep
                : ExpiryChips.FirstOrDefault(c => c.DaysToExpiry >= 0)?.Date ?? (expiries.Count > 0 ? expiries[^1] : null);
            // The chips were just recreated, and the setter above skips its own chip update when
            // the expiry did not change, so the selection is marked again here; if every chip is
            // already past, the last listed expiry is chosen, and with none the expiry becomes
            // null.
            foreach (var chip in ExpiryChips) chip.IsSelected = chip.Date == _selectedExpiry;
            // Uses the captured underlying, so a selection change during the ladder fetch is
            // caught there too.
            await FetchLadderAsync(underlying, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.Warning($"[OPTION-CHAIN] {ex.Message}");
            StatusMessage = ex.Message;
        }
        finally { IsLoading = false; }
    }

    public async Task LoadLadderAsync(CancellationToken cancellationToken = default)
    {
        IsLoading = true;
        try { await FetchLadderAsync(_selectedUnderlying, cancellationToken); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.Warning($"[OPTION-CHAIN] {ex.Message}");
            StatusMessage = ex.Message;
        }
        finally { IsLoading = false; }
    }

    /// <summary>Same as LoadLadderAsync without the loading flag; a failure leaves the ladder as it was.</summary>
    public async Task RefreshLadderSilentAsync(CancellationToken cancellationToken = default)
    {
        try { await FetchLadderAsync(_selectedUnderlying, cancellationToken); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _logger?.Warning($"[OPTION-CHAIN] {ex.Message}"); }
    }

    /// <summary>Tickers (in rials) fetched elsewhere for the selected expiry take the ladder's place.</summary>
    public void AdoptTickers(IReadOnlyList<OptionTickerDto> tickers)
    {
        // Null is taken as an empty list, which clears the ladder and the quote time.
        SetTickers(tickers ?? []);
    }

    private async Task FetchLadderAsync(string underlying, CancellationToken ct)
    {
        // Without an underlying or an expiry nothing is fetched and the current ladder stays.
        if (underlying.Length == 0 || _selectedExpiry is not { } expiry) return;
        var tickers = await _data.GetTickersAsync(underlying, OptionSymbol.ToExpDate(expiry), ct);
        // Same stale-answer guard as in LoadChainAsync, since the selection can change while the
        // tickers are fetched.
        if (underlying != _selectedUnderlying) return;
        SetTickers(tickers);
        StatusMessage = $"{underlying} · {Strikes.Count} strike";
        QuotesUpdated?.Invoke();
    }

    private void SetTickers(IReadOnlyList<OptionTickerDto> tickers)
    {
        _tickers = tickers;
        // Min over nullable times gives null when no ticker has a time, which IsQuoteUnreliable
        // reports as unreliable.
        _quoteTimeUtc = tickers.Select(t => t.ObservedAtUtc).Where(t => t is not null).Min();
        // The first positive underlying price wins; if every ticker has zero, the previous price
        // is kept rather than reset.
        var price = tickers.Select(t => t.UnderlyingPrice).FirstOrDefault(p => p > 0m);
        if (price > 0m) UnderlyingPrice = price;
        // The price is set first because the ladder uses it to place the at-the-money row.
        RebuildAnalysis();
        RebuildLadder();
        OnPropertiesChanged(nameof(QuoteAgeText), nameof(IsQuoteUnreliable), nameof(IranDataLabel));
    }

    private void RebuildAnalysis()
    {
        _analysisContracts = TsetmcDisplayUnit.Rescale(_contracts, AnalysisFactor);
        _analysisTickers = ToAnalysisUnit(_tickers);
        OnPropertiesChanged(nameof(AnalysisContracts), nameof(AnalysisTickers));
    }

    private void RebuildLadder()
    {
        Strikes.Clear();
        if (_selectedExpiry is { } expiry)
        {
            Func<decimal, string> format = v => IranOptionPriceText.Format(v, _showRial);
            // The ladder reads the rial contracts and converts the greeks itself through
            // GreeksInUnit, so it does not depend on the analysis copies.
            foreach (var row in OptionChainBuilder.BuildLadder(_contracts, IranOptionChainText.GreeksInUnit(_tickers, _showRial),
                         expiry, _underlyingPrice, IranOptionChainText.ReadContract, format, format))
                Strikes.Add(row);
        }
        // Null when no expiry is selected or no row is flagged at the money.
        AtmRow = Strikes.FirstOrDefault(r => r.IsAtm);
    }
}
