using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.MarketData.Client;

public static class LensHttp
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static async Task<T> SendAsync<T>(HttpClient server, HttpRequestMessage request, CancellationToken cancellationToken)
    {
        HttpResponseMessage response;
        try
        {
            response = await server.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException
                                       || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // A TLS handshake failure surfaces as an AuthenticationException inside the
            // HttpRequestException. It gets its own code so certificate trouble is not reported as
            // unreachability.
            var code = ex.InnerException is System.Security.Authentication.AuthenticationException
                ? "LENS_CERTIFICATE"
                : "LENS_UNREACHABLE";
            // No response exists here, so the status is left at its default value.
            throw new LensServerException(default(HttpStatusCode), code, ex.Message);
        }

        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw await RefusalAsync(response, cancellationToken).ConfigureAwait(false);
            }

            try
            {
                // A JSON null body becomes LENS_EMPTY_ANSWER rather than being returned as null.
                return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken).ConfigureAwait(false)
                       ?? throw new LensServerException(response.StatusCode, "LENS_EMPTY_ANSWER", "The server sent an empty answer.");
            }
            catch (JsonException ex)
            {
                throw new LensServerException(response.StatusCode, "LENS_BAD_ANSWER", ex.Message);
            }
        }
    }

    public static JsonContent Body<T>(T value) => JsonContent.Create(value, options: Json);

    private static async Task<LensServerException> RefusalAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        try
        {
            var refusal = await response.Content.ReadFromJsonAsync<LensErrorAnswer>(Json, cancellationToken).ConfigureAwait(false);
            // Only a refusal body with a non-empty code is passed on. Anything else falls through
            // to the generic LENS_HTTP_ code below.
            if (refusal is { Code.Length: > 0 })
            {
                return new LensServerException(response.StatusCode, refusal.Code, refusal.Message);
            }
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or InvalidOperationException)
        {
        }

        return new LensServerException(response.StatusCode, "LENS_HTTP_" + (int)response.StatusCode,
            $"The server answered HTTP {(int)response.StatusCode}.");
    }
}

/// <summary>
/// Every bar comes out of the ingestion store on the license node, so every
/// engineer binds the same data and a backtest stays truthful. Behind
/// <see cref="IMarketDataFetcher"/> nothing goes to the exchange — a library
/// author writes against the interface and never feels the difference.
/// </summary>
public sealed class LensMarketDataFetcher : IMarketDataFetcher
{
    public static readonly TimeSpan InstrumentLife = TimeSpan.FromHours(6);

    private const int MaxPages = 100;

    private readonly HttpClient _server;
    private readonly ILensSessionTokens _tokens;
    private readonly TimeProvider _time;
    private readonly SemaphoreSlim _instrumentGate = new(1, 1);
    private IReadOnlyDictionary<string, LensInstrumentAnswer>? _instrumentBySymbol;
    private long _instrumentsReadAt;

    public LensMarketDataFetcher(HttpClient server, ILensSessionTokens tokens, TimeProvider? time = null)
    {
        _server = server ?? throw new ArgumentNullException(nameof(server));
        _tokens = tokens ?? throw new ArgumentNullException(nameof(tokens));
        _time = time ?? TimeProvider.System;
    }

    public async Task<IReadOnlyList<CandleDto>> GetHistoricalDataAsync(
        string symbol, KlineInterval interval, DateTime startTimeUtc, DateTime endTimeUtc,
        CancellationToken cancellationToken = default)
    {
        // A built-in kind is a re-statement of its base bars, so it is asked for
        // and sealed as the base bars it is made of.
        if (CandleAggregator.IsAggregated(interval))
        {
            return CandleAggregator.ResampleCandles(
                await GetHistoricalDataAsync(symbol, CandleAggregator.BaseIntervalFor(interval), startTimeUtc,
                    endTimeUtc, cancellationToken).ConfigureAwait(false), interval);
        }

        return await PageAsync(symbol, interval, UnixMs(startTimeUtc), UnixMs(endTimeUtc), int.MaxValue, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<CandleDto>> GetRecentCandlesAsync(
        string symbol, KlineInterval interval, int count, CancellationToken cancellationToken = default)
    {
        // A zero or negative count returns an empty list without contacting the server.
        if (count <= 0)
        {
            return [];
        }

        if (CandleAggregator.IsAggregated(interval))
        {
            // Asked from the base, then cut: one window would undershoot by up to
            // 59 minutes whatever overfetch it carried, because a store answer
            // stops at the last *sealed* hour and the still-open one is the bar
            // an engineer wants the most.
            var baseInterval = CandleAggregator.BaseIntervalFor(interval);
            // Number of base bars per aggregated bar; for example, an aggregated kind of 4 hours
            // over a 1-hour base gives 4. The division assumes the aggregated span is a whole
            // multiple of the base span.
            var baseBarsPerBar = (int)(interval.ToTimeSpan().Ticks / baseInterval.ToTimeSpan().Ticks);
            var bars = CandleAggregator.ResampleCandles(
                await GetRecentCandlesAsync(symbol, baseInterval, (count + 1) * baseBarsPerBar, cancellationToken)
                    .ConfigureAwait(false), interval);
            // Only the newest count bars are kept, so a partial oldest bucket is dropped when
            // there are more than enough.
            return bars.Count <= count ? bars : bars.Skip(bars.Count - count).ToList();
        }

        return await PageAsync(symbol, interval, null, null, count, cancellationToken).ConfigureAwait(false);
    }

    public async Task<CandleDto?> GetLatestCandleAsync(
        string symbol, KlineInterval interval, CancellationToken cancellationToken = default)
    {
        var recent = await GetRecentCandlesAsync(symbol, interval, 1, cancellationToken).ConfigureAwait(false);
        return recent.Count > 0 ? recent[^1] : null;
    }

    public async Task<bool> IsSymbolValidAsync(string symbol, CancellationToken cancellationToken = default) =>
        (await InstrumentsAsync(cancellationToken).ConfigureAwait(false)).ContainsKey(symbol);

    public async Task<IReadOnlyList<string>> GetAllSymbolsAsync(CancellationToken cancellationToken = default) =>
        (await InstrumentsAsync(cancellationToken).ConfigureAwait(false)).Keys.Order(StringComparer.Ordinal).ToList();

    private async Task<IReadOnlyList<CandleDto>> PageAsync(
        string symbol, KlineInterval interval, long? startMs, long? endMs, int want, CancellationToken cancellationToken)
    {
        var category = await CategoryAsync(symbol, cancellationToken).ConfigureAwait(false);
        var candles = new SortedDictionary<long, CandleDto>();
        long? end = endMs;

        // MaxPages caps the number of round trips, so an unbounded range stops after 100 pages
        // even if the store keeps answering with full pages.
        for (var page = 0; page < MaxPages && candles.Count < want; page++)
        {
            // Each page asks for at most 5000 bars, or fewer when that many would overshoot want.
            // With want at int.MaxValue, every page asks for 5000.
            var limit = (int)Math.Min(5000L, want - candles.Count);
            var batch = await KlinesAsync(category, symbol, interval, startMs, end, limit, cancellationToken)
                .ConfigureAwait(false);

            var before = candles.Count;
            foreach (var candle in batch)
            {
                // TryAdd keeps the first copy of a bar when pages overlap. Keying by Time keeps
                // the result in ascending time order.
                candles.TryAdd(candle.Time, candle);
            }

            // A short page or no new bar both mean the range is exhausted —
            // stepping the cursor anyway would re-ask the same window forever.
            if (batch.Count < limit || candles.Count == before)
            {
                break;
            }

            // `start`/`end` are inclusive, so the next page ends one
            // millisecond before its own earliest bar — an inclusive cursor
            // would hand the boundary bar back and only Count < limit (which
            // ends every range on a bar boundary) would stop the loop.
            var earliest = UnixMs(batch.Min(c => c.Time));
            // Once a page reaches the requested start, an earlier page would fall outside the
            // range.
            if (startMs is { } floor && earliest <= floor)
            {
                break;
            }

            end = earliest - 1;
        }

        var all = candles.Values.ToList();
        // When there are more bars than wanted, the earliest are dropped and the newest want are
        // kept.
        return all.Count > want ? all.GetRange(all.Count - want, want) : all;
    }

    private async Task<IReadOnlyList<CandleDto>> KlinesAsync(
        string category, string symbol, KlineInterval interval, long? startMs, long? endMs,
        int limit, CancellationToken cancellationToken)
    {
        var path = string.Create(CultureInfo.InvariantCulture,
            $"/api/lens/v1/market/kline?category={category}&symbol={Uri.EscapeDataString(symbol)}&interval={(int)interval}&limit={limit}");
        if (startMs is { } s)
        {
            path += string.Create(CultureInfo.InvariantCulture, $"&start={s}");
        }

        if (endMs is { } e)
        {
            path += string.Create(CultureInfo.InvariantCulture, $"&end={e}");
        }

        var answer = await GetAsync<LensKlineAnswer>(path, cancellationToken).ConfigureAwait(false);
        return answer.Candles;
    }

    /// <summary>
    /// The instrument gives this engineer's activation the owner's categories.
    /// </summary>
    public async Task<LensInstrumentAnswer?> InstrumentAsync(string symbol, CancellationToken cancellationToken = default) =>
        (await InstrumentsAsync(cancellationToken).ConfigureAwait(false)).TryGetValue(symbol, out var instrument)
            ? instrument
            : null;

    /// <summary>
    /// A symbol missing from the instrument list is asked for under the "linear" category.
    /// </summary>
    private async Task<string> CategoryAsync(string symbol, CancellationToken cancellationToken) =>
        (await InstrumentAsync(symbol, cancellationToken).ConfigureAwait(false))?.Category ?? "linear";

    /// <summary>
    /// The universe moves slowly: a fetcher alive under its engineer's route
    /// for hours would otherwise keep the first day's list after the owner
    /// opens or closes a symbol. One roundtrip per life, not per tick.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, LensInstrumentAnswer>> InstrumentsAsync(
        CancellationToken cancellationToken)
    {
        if (Fresh() is { } current)
        {
            return current;
        }

        await _instrumentGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // This is checked again after taking the gate, so callers that waited behind the first
            // fetch reuse its list instead of fetching again.
            if (Fresh() is { } again)
            {
                return again;
            }

            var answer = await GetAsync<LensInstrumentListAnswer>("/api/lens/v1/market/instruments", cancellationToken)
                .ConfigureAwait(false);
            var fresh = new Dictionary<string, LensInstrumentAnswer>(StringComparer.Ordinal);
            foreach (var instrument in answer.Instruments)
            {
                // When a symbol appears more than once, the first entry wins.
                fresh.TryAdd(instrument.Symbol, instrument);
            }

            // This swaps in a whole new dictionary, so readers that skip the gate see either the
            // old list or the new one, never a partial one.
            _instrumentBySymbol = fresh;
            // The read time is taken from the TimeProvider, so a test clock can control expiry
            // through Fresh.
            _instrumentsReadAt = _time.GetTimestamp();
            return fresh;
        }
        finally
        {
            _instrumentGate.Release();
        }
    }

    private IReadOnlyDictionary<string, LensInstrumentAnswer>? Fresh() =>
        _instrumentBySymbol is { } cached && _time.GetElapsedTime(_instrumentsReadAt) < InstrumentLife
            ? cached
            : null;

    private async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken)
    {
        // The session token travels as its own header (§5.2).
        for (var attempt = 0; ; attempt++)
        {
            // The token is fetched again on each attempt, so the retry uses whatever replaced the
            // invalidated one.
            var token = await _tokens.CurrentAsync(cancellationToken).ConfigureAwait(false);
            // A new request is built per attempt because an HttpRequestMessage cannot be sent
            // twice.
            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add("X-BELVEMEX-Lens-Session", token);
            try
            {
                return await LensHttp.SendAsync<T>(_server, request, cancellationToken).ConfigureAwait(false);
            }
            catch (LensServerException ex) when (ex.Status == HttpStatusCode.Unauthorized && attempt == 0)
            {
                _tokens.Invalidate(token);
            }
        }
    }

    private static long UnixMs(DateTime utc) =>
        new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

    /// <summary>A ledger that kept seconds for an early day still yields milliseconds.</summary>
    private static long UnixMs(long candleTime) =>
        candleTime <= 9_999_999_999L ? candleTime * 1000 : candleTime;
}
