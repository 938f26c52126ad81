/*
 * Tests LensMarketDataFetcher against real HTTP listeners on the loopback address. The first class
 * starts StandInApp before each test and checks candle ranges, the newest candles, instrument
 * lookup and 10-minute bars built from 5-minute ones. The second class starts a small server per
 * test whose single delegate decides every answer. It checks that a 401 makes the fetcher
 * invalidate its token and retry once, and that refused connections, empty or malformed JSON,
 * error bodies and other non-success statuses each become a LensServerException with a given code.
 */
using System.Net;
using System.Net.Sockets;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Xunit;

namespace MarketData.Client.Tests;

/// <summary>The token source a test hands in: the licence that stands behind it is not part of these tests.</summary>
sealed class Tokens(params string[] list) : ILensSessionTokens
{
    /// <summary>
    /// Index into the token list, moved on by each Invalidate; CurrentAsync clamps it to the last
    /// token, so Tokens("stale") keeps returning "stale" after being invalidated.
    /// </summary>
    int _next;
    public List<string> Invalidated { get; } = [];
    public ValueTask<string> CurrentAsync(CancellationToken cancellationToken) => ValueTask.FromResult(list[Math.Min(_next, list.Length - 1)]);
    public void Invalidate(string token) { Invalidated.Add(token); _next++; }
}

public sealed class StandInFetcherTests : IAsyncLifetime
{
    /// <summary>
    /// FileEnd lies 172800 seconds, two days, after FileStart.
    /// </summary>
    const long FileStart = 1736121600, FileEnd = FileStart + 2 * 86400; // stubs/data/lens/candles.csv: 2 days of 1-minute bars
    WebApplication _app;
    LensMarketDataFetcher _fetcher;

    /// <summary>
    /// xUnit calls this on a fresh instance before each test, so every test gets its own server and
    /// fetcher.
    /// </summary>
    public async Task InitializeAsync()
    {
        (_app, var address) = await StandInApp.StartAsync();
        _fetcher = new LensMarketDataFetcher(new HttpClient { BaseAddress = address }, new Tokens("test-token"));
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    [Fact]
    public async Task Historical_candles_cover_the_asked_range()
    {
        var from = DateTimeOffset.FromUnixTimeSeconds(FileStart).UtcDateTime;
        // Both ends count: a 12-hour span at 3600-second steps gives FileStart, FileStart+3600,
        // through FileStart+43200, which is 13 bars.
        var candles = await _fetcher.GetHistoricalDataAsync("BTCUSDT", KlineInterval.OneHour, from, from.AddHours(12));
        Assert.Equal(13, candles.Count);
        Assert.Equal(Enumerable.Range(0, 13).Select(i => FileStart + i * 3600L), candles.Select(c => c.Time));
        Assert.Equal(95000.0m, candles[0].Open);
    }

    [Fact]
    public async Task Recent_candles_are_the_newest_count()
    {
        var candles = await _fetcher.GetRecentCandlesAsync("SOLUSDT", KlineInterval.FifteenMinutes, 10); // asked under its own category, spot
        // The bar that would start at FileEnd lies past the data, so the newest ten run from
        // FileEnd-9000 to FileEnd-900.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => FileEnd - (10 - i) * 900L), candles.Select(c => c.Time));
    }

    [Fact]
    public async Task Instrument_lookup_gives_category_and_tick_size()
    {
        Assert.Equal(new LensInstrumentAnswer("SOLUSDT", "spot", 0.01m), await _fetcher.InstrumentAsync("SOLUSDT"));
        // An unknown symbol yields null rather than an exception.
        Assert.Null(await _fetcher.InstrumentAsync("XRPUSDT"));
    }

    [Fact]
    public async Task Ten_minute_candles_are_resampled_from_five_minute_ones()
    {
        // Starting 300 seconds after FileStart puts the range off the 10-minute grid.
        var from = DateTimeOffset.FromUnixTimeSeconds(FileStart + 300).UtcDateTime;
        var fives = await _fetcher.GetHistoricalDataAsync("BTCUSDT", KlineInterval.FiveMinutes, from, from.AddHours(1));
        var tens = await _fetcher.GetHistoricalDataAsync("BTCUSDT", KlineInterval.TenMinutes, from, from.AddHours(1));
        // The 5-minute bars from +300 to +3900 fill buckets at +0 (the bar at +300 alone) and six
        // full pairs from +600 to +3600, which makes seven.
        Assert.Equal(7, tens.Count); // a lone 5-minute bar opens the range
        Assert.All(tens, c => Assert.Equal(0, c.Time % 600));
        var first = tens[1];
        // The pair at +600 and +900 merges as: open of the first, close of the second, highest
        // high, lowest low and summed volume.
        Assert.Equal((FileStart + 600, fives[1].Open, Math.Max(fives[1].High, fives[2].High), Math.Min(fives[1].Low, fives[2].Low), fives[2].Close, fives[1].Volume + fives[2].Volume),
            (first.Time, first.Open, first.High, first.Low, first.Close, first.Volume));
    }
}

public sealed class FetcherErrorTests
{
    /// <summary>A listener of the test's own on 127.0.0.1 that answers every request with one delegate.</summary>
    static async Task<WebApplication> Serve(RequestDelegate answer)
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 makes the OS pick a free port; after StartAsync, app.Urls holds the address
        // actually bound.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Run(answer);
        await app.StartAsync();
        return app;
    }

    static LensMarketDataFetcher Fetcher(WebApplication app, Tokens tokens) =>
        new(new HttpClient { BaseAddress = new Uri(app.Urls.First()) }, tokens);

    static RequestDelegate Answer(int status, string body) => context =>
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        return context.Response.WriteAsync(body);
    };

    [Fact]
    public async Task A_401_invalidates_the_token_and_is_retried_once()
    {
        var asked = new List<string>();
        await using var app = await Serve(context =>
        {
            // The fetcher sends its session token in this header, and that header alone decides
            // the answer.
            string token = context.Request.Headers["X-BELVEMEX-Lens-Session"]!;
            asked.Add(token);
            return token == "stale"
                ? Answer(401, """{"code":"LENS_NO_SESSION","message":"expired"}""")(context)
                : Answer(200, """{"instruments":[{"symbol":"BTCUSDT","category":"linear","tickSize":0.1}]}""")(context);
        });

        var renewed = new Tokens("stale", "fresh");
        // The first call with "stale" gets a 401; the fetcher invalidates it and retries with
        // "fresh".
        Assert.Equal(["BTCUSDT"], await Fetcher(app, renewed).GetAllSymbolsAsync());
        Assert.Equal(["stale", "fresh"], asked);
        Assert.Equal(["stale"], renewed.Invalidated);

        asked.Clear();
        // The retry gets "stale" again and also fails, so the 401 surfaces; two requests prove
        // there is only one retry.
        var refused = await Assert.ThrowsAsync<LensServerException>(() => Fetcher(app, new Tokens("stale")).GetAllSymbolsAsync());
        Assert.Equal((HttpStatusCode.Unauthorized, "LENS_NO_SESSION"), (refused.Status, refused.Code));
        Assert.Equal(2, asked.Count);
    }

    [Fact]
    public async Task An_unreachable_server_is_LENS_UNREACHABLE()
    {
        // A port is bound and at once released, so nothing is listening on it and the connection
        // is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var fetcher = new LensMarketDataFetcher(new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") }, new Tokens("t"));
        var failure = await Assert.ThrowsAsync<LensServerException>(() => fetcher.GetAllSymbolsAsync());
        // No response ever arrives, so Status stays at its default of 0.
        Assert.Equal((default(HttpStatusCode), "LENS_UNREACHABLE"), (failure.Status, failure.Code));
    }

    /// <summary>
    /// A body of null gives an empty answer, truncated JSON a bad one, a JSON error body passes its
    /// own code through, and a non-JSON 502 becomes LENS_HTTP_ plus the status.
    /// </summary>
    [Theory]
    [InlineData(200, "null", "LENS_EMPTY_ANSWER")]
    [InlineData(200, "{\"instruments\":", "LENS_BAD_ANSWER")]
    [InlineData(403, """{"code":"LENS_LICENSE_REVOKED","message":"revoked"}""", "LENS_LICENSE_REVOKED")]
    [InlineData(502, "<html>bad gateway</html>", "LENS_HTTP_502")]
    public async Task Answers_map_to_their_codes(int status, string body, string code)
    {
        await using var app = await Serve(Answer(status, body));
        var failure = await Assert.ThrowsAsync<LensServerException>(() => Fetcher(app, new Tokens("t")).GetAllSymbolsAsync());
        Assert.Equal(((HttpStatusCode)status, code), (failure.Status, failure.Code));
    }
}
