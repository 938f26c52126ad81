/*
 * Fetches Iran option market data from a proxy server over HTTP and caches each answer by request
 * path. The public getters turn an underlying name into a numeric code through CodeOfAsync, which
 * refreshes the name-to-code map from the underlyings list when a name is unknown. They then load
 * the path, caching for 15 seconds, or 10 minutes for IV rank. The cache, the name map and the
 * last answer are shared state guarded by _gate. Locks cover only dictionary access and are never
 * held across an await, so two concurrent misses can both fetch the same path. List and underlying
 * requests fail through SendAsync, and successful ones pass their headers to Remember.
 */
using System.Net.Http.Json;
using System.Text.Json;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>دادهٔ آپشن بورس ایران از راه HTTP و مسیرهای <c>/api/v1/iran-options/*</c> سرور.</summary>
public sealed class TsetmcProxyOptionMarketData : ITsetmcOptionMarketData, IOptionMarketDataService
{
    /// <summary>
    /// Each path is appended to the proxy root after trailing slashes are trimmed. The three paths
    /// ending in a slash get the underlying code appended directly, which keeps their cache keys
    /// distinct from each other and from UnderlyingsPath.
    /// </summary>
    public const string UnderlyingsPath = "/api/v1/iran-options/underlyings";
    public const string ChainPath = "/api/v1/iran-options/chain/";
    public const string TickersPath = "/api/v1/iran-options/tickers/";
    public const string IvRankPath = "/api/v1/iran-options/iv-rank/";

    /// <summary>
    /// GetCachedAsync uses this window, and IvRankCacheTime is used only by GetIvRankAsync.
    /// </summary>
    public static readonly TimeSpan CacheTime = TimeSpan.FromSeconds(15);
    public static readonly TimeSpan IvRankCacheTime = TimeSpan.FromMinutes(10);

    /// <summary>ریشهٔ API؛ مسیرها به انتهای آن افزوده می‌شوند.</summary>
    private readonly Func<string> _proxyRoot;
    private readonly HttpClient _http;
    private readonly TimeProvider _time;
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by full request path. When is the UTC time the entry was stored. Data is the loaded
    /// list, or NoRank for an empty IV rank.
    /// </summary>
    private readonly Dictionary<string, (DateTime When, object Data)> _cache = new(StringComparer.Ordinal);
    /// <summary>
    /// Never mutated in place: GetUnderlyingsAsync builds a new dictionary and swaps it in under
    /// the lock.
    /// </summary>
    private Dictionary<string, string> _codeByName = new(StringComparer.Ordinal);
    private TsetmcAnswerInfo? _lastAnswer;

    /// <summary>
    /// Web defaults match camelCase JSON property names case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// proxyRoot is invoked on every request, so a changed root takes effect without rebuilding the
    /// instance.
    /// </summary>
    public TsetmcProxyOptionMarketData(Func<string> proxyRoot, HttpClient http, TimeProvider? time = null)
    {
        _proxyRoot = proxyRoot ?? throw new ArgumentNullException(nameof(proxyRoot));
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _time = time ?? TimeProvider.System;
    }

    /// <summary>اطلاعات آخرین پاسخ سرور.</summary>
    public TsetmcAnswerInfo? LastAnswer
    {
        get { lock (_gate) return _lastAnswer; }
    }

    public async Task<IReadOnlyList<TsetmcUnderlyingInfo>> GetUnderlyingsAsync(CancellationToken cancellationToken = default)
    {
        // GetProperty throws if a field is missing. Entries whose code or normalized name is empty
        // are dropped, and the rest are sorted by name with ordinal comparison.
        var list = (IReadOnlyList<TsetmcUnderlyingInfo>)await GetCachedAsync(UnderlyingsPath, async ct =>
        {
            using var doc = await GetJsonAsync(UnderlyingsPath, ct).ConfigureAwait(false);
            return doc.RootElement.EnumerateArray()
                .Select(u => new TsetmcUnderlyingInfo(
                    u.GetProperty("insCode").GetString() ?? "",
                    TsetmcText.Normalize(u.GetProperty("name").GetString()),
                    u.GetProperty("pairCount").GetInt32(),
                    u.GetProperty("lastPrice").GetDecimal()))
                .Where(u => u.InsCode.Length > 0 && u.Name.Length > 0)
                .OrderBy(u => u.Name, StringComparer.Ordinal)
                .ToList();
        }, cancellationToken).ConfigureAwait(false);

        // The map is rebuilt even when the list came from cache. For duplicate names the first
        // entry wins, and because OrderBy is stable that is the one the server listed first.
        lock (_gate)
            _codeByName = list.GroupBy(u => u.Name, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.First().InsCode, StringComparer.Ordinal);
        return list;
    }

    public async Task<IReadOnlyList<OptionInstrumentDto>> GetChainAsync(string underlying, CancellationToken cancellationToken = default)
    {
        // The cast holds because each path is only ever stored by its own loader.
        var path = ChainPath + await CodeOfAsync(underlying, cancellationToken).ConfigureAwait(false);
        return (IReadOnlyList<OptionInstrumentDto>)await GetCachedAsync(path, async ct => await GetListAsync<OptionInstrumentDto>(path, ct).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>سرور <c>expDate</c> را پشتیبانی نمی‌کند؛ همهٔ Tickerهای دارایی برگردانده می‌شوند.</summary>
    public async Task<IReadOnlyList<OptionTickerDto>> GetTickersAsync(string underlying, string? expDate = null, CancellationToken cancellationToken = default)
    {
        // The cache key ignores expDate, so every expiry shares one cached list.
        var path = TickersPath + await CodeOfAsync(underlying, cancellationToken).ConfigureAwait(false);
        return (IReadOnlyList<OptionTickerDto>)await GetCachedAsync(path, async ct => await GetListAsync<OptionTickerDto>(path, ct).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
    }

    public async Task<TsetmcIvRankInfo?> GetIvRankAsync(string underlying, CancellationToken cancellationToken = default)
    {
        var path = IvRankPath + await CodeOfAsync(underlying, cancellationToken).ConfigureAwait(false);

        // An entry counts only if it is at least zero and under 10 minutes old. A stamp in the
        // future, such as after the clock moves back, forces a refetch. For example, stored at
        // 10:00:00, it is still used at 10:09:59 but not at 10:10:00.
        var now = _time.GetUtcNow().UtcDateTime;
        lock (_gate)
        {
            if (_cache.TryGetValue(path, out var hit)
                && now - hit.When < IvRankCacheTime && now >= hit.When)
                return hit.Data as TsetmcIvRankInfo;
        }

        TsetmcIvRankInfo? rank = null;
        // Unlike SendAsync, a failure status does not throw here: it leaves rank null, and that
        // null is cached. This path never calls Remember, so LastAnswer is unchanged.
        using var response = await _http.GetAsync(_proxyRoot().TrimEnd('/') + path, cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
            var root = doc.RootElement;
            // Number yields null when the property is absent or not a JSON number. historyDays
            // falls back to 0, and reason stays null unless it is a string.
            static decimal? Number(JsonElement r, string n) => r.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : null;

            rank = new TsetmcIvRankInfo(
                Number(root, "currentIv"),
                Number(root, "ivRank"),
                Number(root, "ivPercentile"),
                root.TryGetProperty("historyDays", out var h) && h.ValueKind == JsonValueKind.Number ? h.GetInt32() : 0,
                root.TryGetProperty("reason", out var r) && r.ValueKind == JsonValueKind.String ? r.GetString() : null);
        }
        // پاسخ خالی را هم به‌یاد می‌سپارد تا انتخابِ دوبارهٔ همان دارایی آن را دوباره نگیرد.
        lock (_gate)
            _cache[path] = (_time.GetUtcNow().UtcDateTime, (object?)rank ?? NoRank);
        return rank;
    }

    /// <summary>
    /// Stands in for a null rank, because cache entries hold a non-null object.
    /// </summary>
    private static readonly object NoRank = new();

    private async Task<string> CodeOfAsync(string underlying, CancellationToken ct)
    {
        // Input that normalizes to all ASCII digits is taken as a code with no lookup, so " 123 "
        // becomes "123".
        var name = TsetmcText.Normalize(underlying);
        if (name.Length > 0 && name.All(char.IsAsciiDigit))
            return name;
        string? code;
        lock (_gate)
            _codeByName.TryGetValue(name, out code);
        // On a miss the underlyings are reloaded once, but that call may be served from the
        // 15-second cache. A name still missing afterwards throws InvalidOperationException.
        if (code is null)
        {
            await GetUnderlyingsAsync(ct).ConfigureAwait(false);
            lock (_gate)
                _codeByName.TryGetValue(name, out code);
        }
        return code ?? throw new InvalidOperationException("«" + name + "» در فهرست آپشن‌های بورس ایران نیست.");
    }

    private async Task<object> GetCachedAsync(string key, Func<CancellationToken, Task<object>> load, CancellationToken ct)
    {
        // This time is read before loading and decides freshness. The stored stamp is read after
        // the load finishes.
        var when = _time.GetUtcNow().UtcDateTime;

        lock (_gate)
        {
            if (_cache.TryGetValue(key, out var cached) && when - cached.When < CacheTime && when >= cached.When)
                return cached.Data;
        }

        // If load throws, nothing is cached, so the next call tries again.
        var data = await load(ct).ConfigureAwait(false);
        lock (_gate)
            _cache[key] = (_time.GetUtcNow().UtcDateTime, data);
        return data;
    }

    private async Task<IReadOnlyList<T>> GetListAsync<T>(string path, CancellationToken ct)
    {
        // SendAsync throws on failure statuses, so Remember sees only successful responses. A JSON
        // null body becomes an empty list.
        using var response = await SendAsync(path, ct).ConfigureAwait(false);
        Remember(response);
        return await response.Content.ReadFromJsonAsync<List<T>>(Web, ct).ConfigureAwait(false) ?? [];
    }

    private async Task<JsonDocument> GetJsonAsync(string path, CancellationToken ct)
    {
        using var response = await SendAsync(path, ct).ConfigureAwait(false);
        Remember(response);
        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        // The whole document is parsed before the response is disposed. The caller owns the
        // returned JsonDocument and must dispose it.
        return await JsonDocument.ParseAsync(stream, cancellationToken: ct).ConfigureAwait(false);
    }

    private async Task<HttpResponseMessage> SendAsync(string path, CancellationToken ct)
    {
        // On success the response is returned undisposed, and the caller's using disposes it.
        var response = await _http.GetAsync(_proxyRoot().TrimEnd('/') + path, ct).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
            return response;

        var status = (int)response.StatusCode;
        // 404 با فیلد detail در بدنه یعنی دارایی پیدا نشد؛ بدون آن، سرور این مسیرها را ندارد.
        var notFound = status == 404 && !path.StartsWith(UnderlyingsPath, StringComparison.Ordinal) && (await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false)).Contains("\"detail\"", StringComparison.Ordinal);
        response.Dispose();
        var message = status switch
        {
            404 when notFound => "این دارایی در دیدهٔ بازار آپشن بورس ایران نیست.",
            404 => $"سرور هنوز مسیرهای آپشن بورس ایران را ندارد.",
            429 => "درخواست‌ها به سرور بیش از حد شد؛ چند ثانیه بعد دوباره تلاش می‌شود.",
            503 => "دادهٔ آپشن بورس ایران روی سرور هنوز روشن یا آماده نیست.",
            _ => $"سرور به درخواست آپشن بورس ایران پاسخ {status} داد.",
        };
        // Only an unknown asset throws InvalidOperationException, the same type CodeOfAsync
        // throws. Every other failure, including 429 and 503, throws
        // TsetmcSourceUnavailableException.
        throw notFound ? new InvalidOperationException(message) : new TsetmcSourceUnavailableException(message);
    }

    private void Remember(HttpResponseMessage response)
    {
        var header = (string name) => response.Headers.TryGetValues(name, out var v) ? v.FirstOrDefault() : null;
        var route = header("X-Belvemex-Iran-Options-Route");
        // Without the route header, all other headers are ignored and LastAnswer is untouched.
        if (route is null) return;

        // A time without an offset is read as UTC. An unparseable or missing header gives null, as
        // do the state, rate and date parsers below.
        var observed = DateTime.TryParse(header("X-Belvemex-Iran-Options-Observed"), System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var at) ? DateTime.SpecifyKind(at, DateTimeKind.Utc) : (DateTime?)null;
        var state = Enum.TryParse<TsetmcFreshnessState>(header("X-Belvemex-Iran-Options-Freshness"), out var st) ? st : (TsetmcFreshnessState?)null;
        var rate = decimal.TryParse(header("X-Belvemex-Iran-Options-Rate"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var r) ? r : (decimal?)null;
        var rateDate = DateOnly.TryParseExact(header("X-Belvemex-Iran-Options-Rate-Set-On"), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d : (DateOnly?)null;
        var pricing = header("X-Belvemex-Iran-Options-Pricing");
        // The holiday flag is true only for the exact value "true". The dividends flag is true
        // unless the header is exactly "included", so a missing header gives true. Pricing is true
        // for "black-scholes", or when no pricing header came but a rate parsed.
        var info = new TsetmcAnswerInfo(
            route,
            observed,
            state,
            header("X-Belvemex-Iran-Options-Likely-Holiday") == "true",
            rate,
            rateDate,
            header("X-Belvemex-Iran-Options-Dividends") != "included",
            pricing == "black-scholes" || (pricing is null && rate.HasValue));
        // پاسخ بدون هدر قیمت‌گذاری، پاسخ قبلی را جایگزین نمی‌کند.
        lock (_gate)
        {
            // An answer without a pricing header is stored only if nothing has been stored yet.
            if (pricing is not null || _lastAnswer is null) _lastAnswer = info;
        }
    }
}
