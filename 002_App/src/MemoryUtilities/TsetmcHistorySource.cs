using BELVEMEX.AI.Enterprise.Library.IranOptions;

namespace MemoryUtilities;

/// <summary>
/// TSETMC's public history routes for the desk: daily closes and bars (one feed) and best limits.
/// They are read at TSETMC's own host, or at the same paths under <paramref name="origin"/>.
/// </summary>
internal sealed class TsetmcHistorySource(HttpClient http, TimeProvider time, Uri? origin = null)
    : IClosePriceProvider, IDailyBarProvider, IOrderBookProvider
{
    private Task<string> GetAsync(string url, CancellationToken cancellationToken) =>
        http.GetStringAsync(origin is null ? url : new Uri(origin, new Uri(url).PathAndQuery).ToString(), cancellationToken);

    public async Task<IReadOnlyList<(DateOnly, decimal)>> GetClosePricesAsync(string symbol, CancellationToken cancellationToken) =>
        TsetmcDailyCloses.Parse(await GetAsync(TsetmcDailyCloses.Url(symbol), cancellationToken));

    public async Task<IReadOnlyList<TsetmcDailyBar>> GetDailyBarsAsync(string symbol, CancellationToken cancellationToken) =>
        TsetmcDailyBars.Parse(await GetAsync(TsetmcDailyCloses.Url(symbol), cancellationToken));

    public async Task<TsetmcOrderBook> GetOrderBookAsync(string symbol, CancellationToken cancellationToken) =>
        TsetmcBestLimits.Parse(symbol, await GetAsync(TsetmcBestLimits.Url(symbol), cancellationToken), time.GetUtcNow().UtcDateTime);
}
