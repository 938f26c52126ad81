using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using MemoryUtilities;

namespace App.OptionPayoff;

/// <summary>
/// The contract page opened from a strike cell of the chain: the side's lab figures, its order book,
/// the underlying's daily candles and the exchange margin of selling one contract naked.
/// </summary>
internal sealed class OptionContractViewModel : ViewModelBase
{
    private readonly OptionChainViewModel _chain;
    private readonly OptionChainFiguresModel _lab;
    private readonly IOrderBookProvider? _books;
    private readonly IDailyBarProvider? _bars;
    private readonly global::App.Core.MarginModel _margin;
    private decimal _strike;
    private bool _isCall, _isOpen;
    private OptionQuote _figures = OptionQuote.None;
    private TsetmcOrderBook? _book;
    private IReadOnlyList<TsetmcDailyBar> _candles = [];
    private string _marginText = string.Empty;

    public OptionContractViewModel(OptionChainViewModel chain, OptionChainFiguresModel lab, IOrderBookProvider? books,
        IDailyBarProvider? bars, Func<DateTime> utcNow, global::App.Core.MarginModel margin)
    {
        _chain = chain;
        _lab = lab;
        _books = books;
        _bars = bars;
        _margin = margin;
        CloseCommand = new RelayCommand(_ => IsOpen = false);
    }

    public RelayCommand CloseCommand { get; }
    public bool IsOpen { get => _isOpen; private set => SetProperty(ref _isOpen, value); }
    public OptionQuote Figures { get => _figures; private set => SetProperty(ref _figures, value); }
    public TsetmcOrderBook? Book { get => _book; private set => SetProperty(ref _book, value); }
    public IReadOnlyList<TsetmcDailyBar> Bars { get => _candles; private set => SetProperty(ref _candles, value); }
    public string MarginText { get => _marginText; private set => SetProperty(ref _marginText, value); }

    /// <summary>Opens the page on one side of a ladder row and loads it with its candles.</summary>
    public async Task OpenAsync(OptionStrikeRow row, bool isCall, CancellationToken cancellationToken)
    {
        _strike = row.Strike;
        _isCall = isCall;
        IsOpen = true;
        await RefreshAsync(cancellationToken, true);
    }

    /// <summary>Re-reads the open side from the ladder and its order book; the candles too when asked.</summary>
    public async Task RefreshAsync(CancellationToken cancellationToken, bool withBars)
    {
        if (_chain.Strikes.FirstOrDefault(r => r.Strike == _strike) is not { } row) return;
        Figures = _lab.BuildOptionRow(row, _isCall);
        var quote = _isCall ? row.Call : row.Put;
        MarginText = quote.Exists && _chain.UnderlyingPrice > 0m && ContractSize() is { } size
            ? _chain.IranPrice(TsetmcMargin.Short(_isCall, _chain.UnderlyingPrice, _strike, Math.Max(0m, quote.Mark), size, _margin.Rules).PerContract)
            : string.Empty;
        try
        {
            if (_books is not null && quote.Exists && _lab.InsCodeOf(row, _isCall) is { } insCode) Book = await _books.GetOrderBookAsync(insCode, cancellationToken);
            if (withBars && _bars is not null && await _lab.LoadUnderlyingCodeAsync(cancellationToken) is { } code)
                Bars = await _bars.GetDailyBarsAsync(code, cancellationToken);
        }
        catch (HttpRequestException)
        {
            // The page keeps what it last read.
        }
    }

    private decimal? ContractSize() => _chain.AnalysisContracts.Select(c => c.ContractSize).FirstOrDefault(s => s is > 0m);
}
