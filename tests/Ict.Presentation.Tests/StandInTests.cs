using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Application;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.StandIn;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Ict.Presentation.Tests;

/// <summary>The session token a test hands in; no licence stands behind it.</summary>
sealed class TestTokens : ILensSessionTokens
{
    /// <summary>
    /// Every call yields the same token, and Invalidate keeps nothing, so a refused token is handed
    /// out again unchanged.
    /// </summary>
    public ValueTask<string> CurrentAsync(CancellationToken cancellationToken) => ValueTask.FromResult("test-session");
    public void Invalidate(string token) { }
}

public sealed class StandInTests : IAsyncLifetime
{
    /// <summary>
    /// Two days of 86,400 seconds after the file's first instant.
    /// </summary>
    static readonly DateTimeOffset FileEnd = DateTimeOffset.FromUnixTimeSeconds(1_736_121_600 + 2 * 86400); // end of stubs/data/lens/candles.csv
    WebApplication _app;
    Uri _address;
    LensMarketDataFetcher _fetcher;

    public async Task InitializeAsync()
    {
        (_app, _address) = await StandInApp.StartAsync();
        // The base address ends in a slash (StartAsync adds it), so the fetcher's relative routes
        // resolve under the server root.
        _fetcher = new LensMarketDataFetcher(new HttpClient { BaseAddress = _address }, new TestTokens());
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    /// <summary>
    /// Runs the view model's scan over its whole watchlist, with default settings, 15-minute bars,
    /// a progress sink that is never read, and no cancellation.
    /// </summary>
    sealed class Scanner(IMarketDataFetcher fetcher, string[] symbols)
        : LiquiditySetupScannerViewModel(fetcher, symbols, () => new LiquidityReversalSettings(), KlineInterval.FifteenMinutes)
    {
        public Task<string> Run() => RunScanAsync(Watchlist.ToList(), new Progress<int>(), CancellationToken.None);
    }

    [Fact]
    public async Task Scanner_scans_every_symbol_through_the_fetcher()
    {
        // The third symbol is expected to fail, yet it still gets a result row carrying an error.
        var scanner = new Scanner(_fetcher, ["BTCUSDT", "SOLUSDT", "NOPE"]);
        var status = await scanner.Run();
        Assert.Equal(3, scanner.Results.Count);
        // The status ends with "1 error, 3 symbols." in Persian.
        Assert.EndsWith("1 خطا، 3 نماد.", status);
        Assert.Null(scanner.Results.Single(r => r.Symbol == "BTCUSDT").Error);
        Assert.NotNull(scanner.Results.Single(r => r.Symbol == "NOPE").Error);
    }

    [Fact]
    public async Task Debugger_seed_loads_closed_candles_and_projects_levels()
    {
        var context = new LiquidityMssGapFeedContext("BYBIT", "Linear", "BTCUSDT", 1);
        var seeds = await new LiquidityMssGapSeedLoader().LoadAsync(_fetcher, context, FileEnd,
            new HashSet<string> { "1H", "4H", "1D" }, instantMode: false, CancellationToken.None);
        // Two days of data give 48 one-hour and 12 four-hour bars; the daily set is loaded but not
        // counted.
        Assert.Equal(48, seeds["1H"].Count);
        Assert.Equal(12, seeds["4H"].Count);
        // No seed closes after FileEnd, so only closed candles come back.
        Assert.All(seeds.Values.SelectMany(s => s), c => Assert.True(c.CloseTimeUtc <= FileEnd));

        // The debugger's refresh pass, without its UI marshalling: swings per timeframe, then the engine.
        var all = seeds.Values.SelectMany(s => s).ToArray();
        // Swing strength 2, with the leading guard the source recommends for that strength.
        var swings = new LiquidityStructureSwingSource().DetectSwingsWithPending("1H", seeds["1H"], 2, LiquidityStructureSwingSource.RecommendedLeadingGuardBars(2));
        Assert.NotEmpty(swings.Confirmed);
        // The MSS and gap stages are off, so the levels checked below come from the confirmed 1H
        // swings alone.
        var engine = new LiquidityMssGapLiveProjectionEngineV1(new LiquidityMssGapDetectorOptionsV1
        {
            Exchange = context.Exchange, MarketType = context.MarketType, Symbol = context.Symbol, TickSize = 0.1m,
            ZigZagStrength = 2, Swings = swings.Confirmed, PendingSwings = [], EnableMssStage = false, EnableGapStage = false,
        }, []);
        var projection = engine.ProcessBatch(all, DisplayTimeZoneService.Resolve("UTC"));
        Assert.Equal("BTCUSDT", projection.Symbol);
        Assert.NotEmpty(projection.Levels);
        Assert.Contains(projection.Levels, level => level.SourceTimeframe == "1H");
    }

    sealed class Resolver(Uri endpoint) : ILiquidityMssGapFeedEndpointResolver
    {
        public LiquidityMssGapFeedResolution Resolve(LiquidityMssGapFeedContext context) => LiquidityMssGapFeedResolution.Available(endpoint);
    }

    [Fact]
    public async Task Public_feed_receives_a_confirmed_candle_from_the_stream()
    {
        // The websocket address is the http base with its scheme swapped.
        var endpoint = new Uri(_address.ToString().Replace("http://", "ws://") + "ws/lens/public/linear");
        await using var feed = new LiquidityMssGapPublicFeed(new Resolver(endpoint),
            (socket, _) => socket.Options.SetRequestHeader(LensMarketRoutes.SessionHeader, "test-session"));
        // Continuations run asynchronously, so the awaiting test does not resume inside the feed's
        // event raise.
        var received = new TaskCompletionSource<ClosedCandleV1>(TaskCreationOptions.RunContinuationsAsynchronously);
        feed.ClosedCandleReceived += (_, candle) => received.TrySetResult(candle);
        await feed.StartAsync(new LiquidityMssGapFeedContext("BYBIT", "Linear", "BTCUSDT", 1), new HashSet<string> { "4H" }, CancellationToken.None);
        // The 20-second bound fails the test instead of letting it hang when no candle arrives.
        var candle = await received.Task.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.Equal("4H", candle.Key.Timeframe);
        // The last 4H candle in the file opens four hours before FileEnd and closes at it.
        Assert.Equal(FileEnd - TimeSpan.FromHours(4), candle.Key.OpenTimeUtc);
        Assert.Equal(FileEnd, candle.CloseTimeUtc);
        await feed.StopAsync();
    }
}
