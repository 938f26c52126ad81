using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Interfaces;

/// <summary>
/// Interface for fetching market data from cryptocurrency exchanges.
/// </summary>
public interface IMarketDataFetcher
{
    /// <summary>
    /// Fetches historical kline/candlestick data.
    /// </summary>
    /// <param name="symbol">Trading pair symbol (e.g., "BTCUSDT")</param>
    /// <param name="interval">Time interval for candles</param>
    /// <param name="startTimeUtc">Start time (UTC)</param>
    /// <param name="endTimeUtc">End time (UTC)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of OHLCV candles in chronological order</returns>
    Task<IReadOnlyList<CandleDto>> GetHistoricalDataAsync(
        string symbol,
        KlineInterval interval,
        DateTime startTimeUtc,
        DateTime endTimeUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches the most recent candle for a symbol.
    /// </summary>
    Task<CandleDto?> GetLatestCandleAsync(
        string symbol,
        KlineInterval interval,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches recent candles for a symbol.
    /// </summary>
    Task<IReadOnlyList<CandleDto>> GetRecentCandlesAsync(
        string symbol,
        KlineInterval interval,
        int count,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates if a symbol exists on the exchange.
    /// </summary>
    Task<bool> IsSymbolValidAsync(
        string symbol,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets list of all available symbols.
    /// </summary>
    Task<IReadOnlyList<string>> GetAllSymbolsAsync(
        CancellationToken cancellationToken = default);
}
