/*
 * Declares three asynchronous market-data contracts, each keyed by a symbol string and cancellable
 * through a token, returning close prices, daily bars or an order book.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MemoryUtilities;

internal interface IClosePriceProvider
{
    /// <summary>
    /// Each result item pairs a calendar date with a decimal close; the contract itself fixes no
    /// ordering or duplicate-date rule.
    /// </summary>
    System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<System.ValueTuple<System.DateOnly, decimal>>> GetClosePricesAsync(string symbol, System.Threading.CancellationToken cancellationToken);
}

internal interface IDailyBarProvider
{
    System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<BELVEMEX.AI.Enterprise.Library.IranOptions.TsetmcDailyBar>> GetDailyBarsAsync(string symbol, System.Threading.CancellationToken cancellationToken);
}

internal interface IOrderBookProvider
{
    /// <summary>
    /// Returns a single order-book snapshot for the symbol rather than a list.
    /// </summary>
    System.Threading.Tasks.Task<BELVEMEX.AI.Enterprise.Library.IranOptions.TsetmcOrderBook> GetOrderBookAsync(string symbol, System.Threading.CancellationToken cancellationToken);
}
