using System.Globalization;
using App.Core;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using Localization;
using MemoryUtilities;
using ChainQuote = BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models.OptionQuote;

namespace App.OptionPayoff;

/// <summary>
/// The lab's figures over the chain ladder: for each strike side the TSETMC quote's own figures
/// (ticker, last, change, volume, open interest, traded value, best queues), the moneyness, break-even,
/// intrinsic and time value, the Black-Scholes price at the underlying's historical volatility, and
/// the max-pain strike. Ladder rows are in rials; prices asked for by strategy legs are in the
/// analysis unit.
/// </summary>
internal sealed class OptionChainFiguresModel
{
    private readonly OptionChainViewModel _chain;
    private readonly ITsetmcOptionMarketData _data;
    private readonly IClosePriceProvider _history;
    private readonly DeskSettings _settings;
    private readonly Func<DateTime> _utcNow;
    private readonly Dictionary<string, decimal?> _average5 = new(StringComparer.Ordinal);
    private decimal? _maxPain;
    private bool _maxPainKnown;

    public OptionChainFiguresModel(OptionChainViewModel chain, ITsetmcOptionMarketData data, IClosePriceProvider history,
        DeskSettings settings, Func<DateTime> utcNow)
    {
        _chain = chain;
        _data = data;
        _history = history;
        _settings = settings;
        _utcNow = utcNow;
        // New quotes change every figure and the max-pain strike.
        chain.QuotesUpdated += () => { _maxPainKnown = false; FiguresChanged?.Invoke(); };
    }

    /// <summary>Raised when the figures a cell shows may have changed.</summary>
    public event Action? FiguresChanged;

    /// <summary>The underlying's annualised historical volatility over the desk's window; null until loaded.</summary>
    public double? Volatility { get; private set; }

    /// <summary>Loads the underlying's closes and works out its historical volatility.</summary>
    public async Task LoadVolatilityAsync(CancellationToken cancellationToken)
    {
        string? code = await LoadUnderlyingCodeAsync(cancellationToken);
        var closes = code is null ? [] : await _history.GetClosePricesAsync(code, cancellationToken);
        Volatility = IranHistoricalVolatility.Compute(closes, _settings.HvWindow)?.Volatility;
        FiguresChanged?.Invoke();
    }

    /// <summary>Loads each ladder contract's five-day average traded value, where the history has daily bars.</summary>
    public async Task LoadAverageValuesAsync(CancellationToken cancellationToken)
    {
        if (_history is not IDailyBarProvider bars) return;
        foreach (var (row, isCall) in _chain.Strikes.SelectMany(r => new[] { (r, true), (r, false) }).ToList())
        {
            var quote = isCall ? row.Call : row.Put;
            if (!quote.Exists) continue;
            try { _average5[quote.Symbol] = InsCodeOf(row, isCall) is { } code ? TsetmcDailyBars.AverageValue(await bars.GetDailyBarsAsync(code, cancellationToken)) : null; }
            catch (Exception ex) when (ex is HttpRequestException or ArgumentException) { _average5[quote.Symbol] = null; }
        }
        FiguresChanged?.Invoke();
    }

    /// <summary>The TSETMC code of the selected underlying, or null when the source does not list it.</summary>
    public async Task<string?> LoadUnderlyingCodeAsync(CancellationToken cancellationToken)
    {
        string selected = _chain.SelectedUnderlying;
        return (await _data.GetUnderlyingsAsync(cancellationToken)).FirstOrDefault(u => u.Name == selected)?.InsCode;
    }

    /// <summary>The TSETMC instrument code of one side of a ladder row, which its history and book routes take; null when the snapshot lacks the row.</summary>
    public string? InsCodeOf(OptionStrikeRow row, bool isCall) =>
        PairAt(_chain.SelectedExpiry, row.Strike) is { } pair ? (isCall ? pair.Call : pair.Put).InsCode : null;

    /// <summary>The Black-Scholes price in the analysis unit at the historical volatility and the desk's rate; null without them.</summary>
    public decimal? ComputeTheoreticalPrice(decimal strike, DateOnly expiry, bool isCall) =>
        Volatility is { } volatility
            ? IranOptionLabFigures.Theoretical(_chain.AnalysisUnderlyingPrice, strike,
                IranOptionLabFigures.YearsToExpiry(TehranMarketClock.ExpiryUtc(expiry), _utcNow()),
                _settings.RatePercent / 100d, volatility, isCall)?.Price
            : null;

    /// <summary>True for the strike where the open interest's total intrinsic value is least.</summary>
    public bool IsMaxPainRow(OptionStrikeRow row)
    {
        if (!_maxPainKnown)
        {
            _maxPain = MaxPainCalculator.FindMaxPainStrike(_chain.Strikes.Select(r => new StrikeOpenInterest(r.Strike,
                r.Call.Exists && !r.Call.OpenInterestUnknown ? r.Call.OpenInterest : null,
                r.Put.Exists && !r.Put.OpenInterestUnknown ? r.Put.OpenInterest : null)).ToList());
            _maxPainKnown = true;
        }
        return _maxPain == row.Strike;
    }

    /// <summary>One side's figures of a ladder row, as the grid shows them.</summary>
    public OptionQuote BuildOptionRow(OptionStrikeRow row, bool isCall)
    {
        ChainQuote quote = isCall ? row.Call : row.Put;
        if (!quote.Exists) return OptionQuote.None;
        TsetmcOptionPair? pair = PairAt(_chain.SelectedExpiry, row.Strike);
        TsetmcOptionQuote? side = pair is null ? null : isCall ? pair.Call : pair.Put;
        string dash = StringTable.StringEntry329();
        string Price(decimal? rial) => rial is > 0m ? _chain.IranPrice(rial.Value) : dash;
        string Count(decimal? value) => value is { } v ? v.ToString("#,##0", CultureInfo.InvariantCulture) : dash;

        decimal spot = _chain.UnderlyingPrice, factor = _chain.AnalysisFactor;
        decimal premium = quote.Mark > 0m ? quote.Mark : side?.LastPrice ?? 0m;
        decimal intrinsic = IranOptionLabFigures.Intrinsic(spot, row.Strike, isCall);
        decimal breakeven = IranOptionLabFigures.Breakeven(row.Strike, premium, isCall);
        decimal? distance = premium > 0m ? IranOptionLabFigures.BreakevenDistance(breakeven, spot) : null;
        decimal? timeValue = premium > 0m ? IranOptionLabFigures.TimeValue(premium, intrinsic) : null;
        decimal? theoretical = _chain.SelectedExpiry is { } expiry && factor > 0m
            ? ComputeTheoreticalPrice(row.Strike * factor, expiry, isCall) / factor : null;
        decimal? change = side is { LastPrice: > 0m, YesterdayPrice: > 0m } ? (side.LastPrice - side.YesterdayPrice) / side.YesterdayPrice : null;
        decimal? volume = side?.Volume ?? (quote.VolumeUnknown ? null : quote.Volume24h);
        decimal? openInterest = side?.OpenInterest ?? (quote.OpenInterestUnknown ? null : quote.OpenInterest);
        decimal? value = side is { LastPrice: > 0m } && pair is not null ? side.Volume * side.LastPrice * pair.ContractSize : null;
        decimal? average5 = _average5.GetValueOrDefault(quote.Symbol);
        bool inTheMoney = isCall ? row.IsCallItm : row.IsPutItm;

        return new OptionQuote(
            side is { Ticker.Length: > 0 } ? side.Ticker : quote.Symbol,
            Price(theoretical),
            quote.DeltaText, quote.GammaText, quote.ThetaText, quote.VegaText,
            premium > 0m ? Price(breakeven) : dash,
            distance is { } d ? ReturnsModel.FormatPercent(d) : dash,
            Price(intrinsic),
            timeValue is { } time ? _chain.IranPrice(time) : dash,
            Count(volume),
            inTheMoney ? StringTable.StringEntry900() : StringTable.StringEntry171(),
            Price(side?.LastPrice))
        {
            ValueTraded = Price(value),
            Average5 = Price(average5),
            BidQuantity = Count(side?.BestBidQuantity),
            AskQuantity = Count(side?.BestAskQuantity),
            OpenInterest = Count(openInterest),
            Change = change is { } c ? ReturnsModel.FormatPercent(c) : dash,
            ChangeValue = change,
            Numbers = new Dictionary<string, decimal?>(StringComparer.Ordinal)
            {
                [nameof(OptionQuote.Theoretical)] = theoretical,
                [nameof(ChainQuote.MarkIv)] = quote.MarkIv > 0m ? quote.MarkIv : null,
                [nameof(OptionQuote.Delta)] = quote.GreeksUnknown ? null : quote.Delta,
                [nameof(OptionQuote.Gamma)] = quote.GreeksUnknown ? null : quote.Gamma,
                [nameof(OptionQuote.Theta)] = quote.GreeksUnknown ? null : quote.Theta,
                [nameof(OptionQuote.Vega)] = quote.GreeksUnknown ? null : quote.Vega,
                [nameof(OptionQuote.Breakeven)] = premium > 0m ? breakeven : null,
                [nameof(OptionQuote.BreakevenDistance)] = distance,
                [nameof(OptionQuote.Intrinsic)] = intrinsic,
                [nameof(OptionQuote.TimeValue)] = timeValue,
                [nameof(OptionQuote.Volume)] = volume,
                [nameof(OptionQuote.Last)] = side?.LastPrice,
                [nameof(OptionQuote.ValueTraded)] = value,
                [nameof(OptionQuote.Average5)] = average5,
                [nameof(OptionQuote.BidQuantity)] = side?.BestBidQuantity,
                [nameof(OptionQuote.AskQuantity)] = side?.BestAskQuantity,
                [nameof(OptionQuote.OpenInterest)] = openInterest,
                [nameof(OptionQuote.Change)] = change,
            },
        };
    }

    /// <summary>
    /// The contracts a strategy's legs take at one strike slot: each leg's ticker and its executable
    /// premium (ask to buy, bid to sell). The strike is in the analysis unit.
    /// </summary>
    public StrikeLabel BuildStrategyLegs(OptionStrategyDefinition strategy, int slot, DateOnly? expiry, decimal strike, bool isAtm)
    {
        decimal factor = _chain.AnalysisFactor;
        TsetmcOptionPair? pair = factor > 0m ? PairAt(expiry, strike / factor) : null;
        var contracts = pair is null
            ? []
            : strategy.Legs.Where(l => l.StrikeSlot == slot).Select(l =>
            {
                bool call = l.Type == OptionType.Call, buy = l.Side == OrderSide.Buy;
                TsetmcOptionQuote side = call ? pair.Call : pair.Put;
                decimal price = buy ? side.BestAsk : side.BestBid;
                return new OptionContract(side.Ticker, price > 0m ? _chain.IranPrice(price) : StringTable.StringEntry329(), buy);
            }).ToList();
        return new StrikeLabel(contracts, OptionSymbol.FormatStrike(strike), isAtm);
    }

    /// <summary>The strike choice's name: the contracts' tickers, or the strike when none is listed.</summary>
    public string JoinLegNames(OptionStrategyDefinition strategy, int slot, DateOnly? expiry, decimal strike)
    {
        var label = BuildStrategyLegs(strategy, slot, expiry, strike, false);
        return label.Contracts.Count > 0 ? string.Join(" - ", label.Contracts.Select(c => c.Name)) : label.Strike;
    }

    private TsetmcOptionPair? PairAt(DateOnly? expiry, decimal rialStrike) =>
        expiry is { } date && _data is TsetmcLocalOptionMarketData { LastSnapshot: { } snapshot }
            ? snapshot.Pairs.FirstOrDefault(p => p.UnderlyingName == _chain.SelectedUnderlying && p.ExpiryDate == date && p.Strike == rialStrike)
            : null;
}
