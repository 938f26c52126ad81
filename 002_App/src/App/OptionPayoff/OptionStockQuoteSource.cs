#pragma warning disable CA1416

using System;
using System.Threading;
using System.Threading.Tasks;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using Localization;
using MemoryUtilities;

namespace App.OptionPayoff;

/// <summary>
/// سرخط عرضه و تقاضای سهم پایه را از دفتر سفارش می‌خواند و قیمت قابل معامله‌ی سهم را برای زنجیره‌ی اختیار می‌سازد.
/// </summary>
internal sealed class OptionStockQuoteSource
{
    private readonly IOrderBookProvider _source;
    private readonly OptionChainViewModel _chain;
    private readonly Func<CancellationToken, Task<string?>> _underlyingCode;
    /// <summary>
    /// _book is valid only for the underlying recorded in _for; Book hides it once the selection
    /// changes.
    /// </summary>
    private TsetmcOrderBook? _book;
    private string? _for;

    /// <param name="underlyingCode">کد سهم پایه‌ی انتخاب‌شده را برمی‌گرداند.</param>
    public OptionStockQuoteSource(IOrderBookProvider source, OptionChainViewModel chain,
                      Func<CancellationToken, Task<string?>> underlyingCode)
    {
        _source = source;
        _chain = chain;
        _underlyingCode = underlyingCode;
    }

    /// <summary>وقتی سهم پایه یا سرخط عرضه و تقاضای آن تغییر کند اعلام می‌شود.</summary>
    public event Action? Changed;

    /// <summary>دفتر سفارش سهم پایه‌ی انتخاب‌شده‌ی فعلی، اگر خوانده شده باشد.</summary>
    public TsetmcOrderBook? Book => _for == _chain.SelectedUnderlying ? _book : null;

    /// <summary>
    /// دفتر سفارش سهم پایه‌ی انتخاب‌شده را دوباره می‌خواند؛ اگر در این فاصله سهم پایه عوض شود نتیجه کنار گذاشته می‌شود.
    /// </summary>
    public async Task RefreshAsync(CancellationToken ct)
    {
        if (_source is null)
            return;

        string? key = _chain.SelectedUnderlying;
        if (string.IsNullOrWhiteSpace(key))
            return;

        string? code = await this._underlyingCode(ct);
        if (code is null)
            return;

        // The selection may change while awaiting, so the result is stored only if the underlying
        // is still the same.
        var book = await _source.GetOrderBookAsync(code, ct);
        if (_chain.SelectedUnderlying != key)
            return;

        // Changed fires only on a new underlying or a moved best bid or ask, not on every refresh.
        bool changed = _for != key
                       || _book?.BestAsk != book?.BestAsk
                       || _book?.BestBid != book?.BestBid;
        _book = book;
        _for = key;

        if (changed)
            Changed?.Invoke();
    }

    /// <summary>
    /// قیمت سهم برای خرید، بر پایه‌ی سرخط عرضه.
    /// </summary>
    public OptionStockQuote? GetQuote()
        => this.GetQuote(OrderSide.Buy);

    public OptionStockQuote? GetQuote(OrderSide intent)
    {
        var book = Book;
        if (book is null)
            return null;

        // Selling uses the best bid and buying the best ask; a zero or negative price means an
        // empty queue and yields no quote. Prices are scaled by AnalysisFactor.
        return intent switch
        {
            OrderSide.Sell when book.BestBid > 0m => new OptionStockQuote(book.BestBid * _chain.AnalysisFactor, true, StringTable.fv()),
            OrderSide.Sell => null,
            _ when book.BestAsk > 0m => new OptionStockQuote(book.BestAsk * _chain.AnalysisFactor, true, StringTable.fV()),
            _ => null,
        };
    }

    /// <summary>
    /// دلیل نبود قیمت قابل معامله برای خرید سهم.
    /// </summary>
    public string? WhyNoQuote => this.ExplainMissingQuote(OrderSide.Buy);

    public string? ExplainMissingQuote(OrderSide intent)
    {
        var book = Book;
        // Missing book is reported before empty queues; a quotable side returns null.
        return book is null
            ? StringTable.fX()
            : intent == OrderSide.Sell && book.BestBid <= 0m
                ? StringTable.fx()
                : intent == OrderSide.Buy && book.BestAsk <= 0m
                    ? StringTable.fY()
                    : null;
    }
}
