/*
 * Read contract for option market data: the instrument chain for an underlying, and its tickers
 * with an expiry-date argument that defaults to null. Both calls accept cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Interfaces;

public interface IOptionMarketDataService
{
    Task<IReadOnlyList<OptionInstrumentDto>> GetChainAsync(string underlying, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OptionTickerDto>> GetTickersAsync(string underlying, string? expDate = null, CancellationToken cancellationToken = default);
}
