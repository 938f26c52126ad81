using System.Globalization;
using System.Net.Http.Json;
using System.Text;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Fetches TSETMC's market watch directly, or through this project's own relay.
/// </summary>
/// <remarks>
/// One GET per scope. Failures are returned as a <see cref="TsetmcFetchResult"/>
/// rather than thrown, except for the caller's own cancellation.
/// </remarks>
public sealed class TsetmcDirectFetchRoute : ITsetmcFetchRoute
{
    /// <summary>
    /// Shared-secret header for the relay's endpoint. Sent on every fetch whenever a
    /// token is configured.
    /// </summary>
    public const string RelayTokenHeader = "X-Belvemex-Relay-Token";

    /// <summary>The largest answer this accepts, in bytes (8 MiB).</summary>
    public const int MaxAnswerBytes = 8 * 1024 * 1024;

    /// <summary>
    /// Sent on every request along with the Referrer set in FetchAsync.
    /// </summary>
    private const string UserAgent = "Mozilla/5.0 (compatible; BELVEMEX-OptionView/1.0)";

    private readonly HttpClient _http;
    private readonly TimeProvider _time;
    private readonly string? _url;
    private readonly string? _relayToken;

    /// <summary>
    /// <paramref name="baseUrl"/> is the relay's base address; it must be an absolute
    /// https address. When set, each scope is requested at that base with the scope's
    /// number appended as a path segment, instead of from TSETMC itself.
    /// </summary>
    public TsetmcDirectFetchRoute(
        HttpClient http, TimeProvider time, string name = "direct", string? baseUrl = null,
        string? relayToken = null)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _time = time ?? throw new ArgumentNullException(nameof(time));
        Name = string.IsNullOrWhiteSpace(name)
            ? throw new ArgumentException("A route needs a name.", nameof(name))
            : name.Trim();

        // When no relay base is given, UrlOf falls back to TSETMC's own watch URL.
        if (baseUrl is not null)
        {
            if (!Uri.TryCreate(baseUrl.Trim(), UriKind.Absolute, out var parsed)
                || !string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The relay base must be an absolute https address.", nameof(baseUrl));
            }

            // A trailing slash is removed so that UrlOf can add exactly one "/" before the scope
            // number.
            _url = parsed.ToString().TrimEnd('/');
        }

        // A blank token counts as no token, so the header is never sent empty.
        _relayToken = string.IsNullOrWhiteSpace(relayToken) ? null : relayToken;
    }

    public string Name { get; }

    /// <summary>The exact address one scope is sent to.</summary>
    public string UrlOf(MarketWatchScope scope) => _url is null
        ? TsetmcVenue.MarketWatchUrl(scope)
        : _url + "/" + ((int)scope).ToString(CultureInfo.InvariantCulture);

    public async Task<TsetmcFetchResult> FetchAsync(
        MarketWatchScope scope, CancellationToken cancellationToken)
    {
        // The request is disposed on every path, including the failure paths.
        using var request = new HttpRequestMessage(HttpMethod.Get, UrlOf(scope));

        try
        {
            // Browser-like headers, sent whether or not a relay carries the request.
            request.Headers.Referrer = new Uri("https://www.tsetmc.com/");
            // TryAddWithoutValidation sends the values exactly as given, without the typed header
            // parsers.
            if (_relayToken is not null)
                request.Headers.TryAddWithoutValidation(RelayTokenHeader, _relayToken);
            request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
            request.Headers.TryAddWithoutValidation("Accept", "application/json");

            // ResponseHeadersRead returns as soon as the headers arrive, so the status and
            // declared length can be checked before the body is downloaded.
            using var response = await _http
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);

            // Screen before reading: a refused response's body is not worth draining.
            if (!response.IsSuccessStatusCode)
                return Fail(TsetmcFetchFailure.HttpStatus, (int)response.StatusCode);

            // A declared length over the limit is refused without reading the body; a missing
            // length passes on to the check after reading.
            var declared = response.Content.Headers.ContentLength;
            if (declared is > MaxAnswerBytes)
                return Fail(TsetmcFetchFailure.TooLarge, (int)response.StatusCode);

            // Checked again after reading, since a length need not be declared.
            var body = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            // The size check after reading applies only once the whole body is in memory, so a
            // response without a declared length is buffered in full before it is refused.
            if (body.Length > MaxAnswerBytes)
                return Fail(TsetmcFetchFailure.TooLarge, (int)response.StatusCode);

            // The body is always decoded as UTF-8, whatever charset the response declares.
            return new TsetmcFetchResult
            {
                Text = Encoding.UTF8.GetString(body),
                ReceivedAtUtc = _time.GetUtcNow().UtcDateTime,
                Route = Name,
                StatusCode = (int)response.StatusCode,
            };
        }
        catch (OperationCanceledException)
            when (cancellationToken.IsCancellationRequested)
        {
            // The caller cancelled: that is not a route failure and must not be folded
            // into one, or a failover above this would read a shutdown as a dead host.
            throw;
        }
        catch (OperationCanceledException)
        {
            // HttpClient.Timeout surfaces here rather than as HttpRequestException.
            return Fail(TsetmcFetchFailure.Timeout, null);
        }
        catch (HttpRequestException e)
        {
            // The HTTP status is recorded only when the exception carries one.
            return Fail(TsetmcFetchFailure.Network, e.StatusCode is { } code ? (int)code : null);
        }
    }

    /// <summary>
    /// The failure result has no text, so IsSuccess is false.
    /// </summary>
    private TsetmcFetchResult Fail(TsetmcFetchFailure failure, int? status) => new()
    {
        ReceivedAtUtc = _time.GetUtcNow().UtcDateTime,
        Route = Name,
        Failure = failure,
        StatusCode = status,
    };
}
