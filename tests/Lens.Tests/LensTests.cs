using System.Reflection;
using System.Runtime.CompilerServices;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Analysis;
using BELVEMEX.AI.Lens.Chart;
using BELVEMEX.AI.Lens.Connection;
using BELVEMEX.AI.Lens.Main;
using BELVEMEX.StandIn;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Lens.Tests;

/// <summary>The session a test hands in: the licence that stands behind it is not part of these tests.</summary>
sealed class Tokens : ILensSessionTokens
{
    /// <summary>
    /// A fixed token; Invalidate keeps nothing.
    /// </summary>
    public ValueTask<string> CurrentAsync(CancellationToken cancellationToken) => ValueTask.FromResult("test-token");
    public void Invalidate(string token) { }
}

/// <summary>The chart page: keeps every script and answers as a page that took it.</summary>
sealed class Page : IChartPage
{
    /// <summary>
    /// The lock guards the list, so a RunAsync call and a Scripts read never touch it at the same
    /// moment.
    /// </summary>
    readonly List<string> _scripts = [];
    /// <summary>
    /// Every script is recorded and answered with "true".
    /// </summary>
    public Task<string> RunAsync(string script) { lock (_scripts) _scripts.Add(script); return Task.FromResult("true"); }
    /// <summary>
    /// Hands back a copy, so callers can enumerate it without holding the lock.
    /// </summary>
    public string[] Scripts { get { lock (_scripts) return [.. _scripts]; } }
    /// <summary>
    /// An ordinal substring match over every script run so far.
    /// </summary>
    public bool Ran(string call) => Scripts.Any(s => s.Contains(call, StringComparison.Ordinal));
}

/// <summary>A server whose first page ends mid-file (day one, 18:00-24:00), so older and newer pages exist.</summary>
sealed class FirstPageMidFile(IMarketDataFetcher inner) : IMarketDataFetcher
{
    /// <summary>
    /// Ignores count and returns the window 64,800 to 86,400 seconds after the file's start, which
    /// is 18:00 to 24:00 of day one.
    /// </summary>
    public Task<IReadOnlyList<CandleDto>> GetRecentCandlesAsync(string s, KlineInterval i, int count, CancellationToken ct = default) =>
        inner.GetHistoricalDataAsync(s, i, LensTests.At(LensTests.FileStart + 64800), LensTests.At(LensTests.FileStart + 86400), ct);
    /// <summary>
    /// Passed through, so the older and newer pages come from the whole file.
    /// </summary>
    public Task<IReadOnlyList<CandleDto>> GetHistoricalDataAsync(string s, KlineInterval i, DateTime a, DateTime b, CancellationToken ct = default) =>
        inner.GetHistoricalDataAsync(s, i, a, b, ct);
    public Task<CandleDto?> GetLatestCandleAsync(string s, KlineInterval i, CancellationToken ct = default) => inner.GetLatestCandleAsync(s, i, ct);
    public Task<bool> IsSymbolValidAsync(string s, CancellationToken ct = default) => inner.IsSymbolValidAsync(s, ct);
    public Task<IReadOnlyList<string>> GetAllSymbolsAsync(CancellationToken ct = default) => inner.GetAllSymbolsAsync(ct);
}

/// <summary>A server on which BTCUSDT's 10:10 bar (day one) has just opened, while a 2-second poll saw 10:09 at H 96135 / C 96100.</summary>
sealed class HeldBarPolledEarly(IMarketDataFetcher inner) : IMarketDataFetcher
{
    /// <summary>
    /// 36,540 seconds is 10 hours 9 minutes, the 10:09 bar of day one.
    /// </summary>
    internal const long Held = LensTests.FileStart + 36540;
    public async Task<IReadOnlyList<CandleDto>> GetRecentCandlesAsync(string s, KlineInterval i, int count, CancellationToken ct = default)
    {
        // Fetches the ten minutes up to the held bar; its last element is the 10:09 bar, and its
        // High and Close are overwritten with the early poll's values.
        var bars = (await inner.GetHistoricalDataAsync(s, i, LensTests.At(Held - 600), LensTests.At(Held), ct)).ToList();
        bars[^1] = bars[^1] with { High = 96135, Close = 96100 };
        return bars;
    }
    public Task<IReadOnlyList<CandleDto>> GetHistoricalDataAsync(string s, KlineInterval i, DateTime a, DateTime b, CancellationToken ct = default) =>
        inner.GetHistoricalDataAsync(s, i, a, b, ct);
    /// <summary>
    /// A range of one instant, 60 seconds after the held bar: the 10:10 bar that has just opened.
    /// </summary>
    public async Task<CandleDto?> GetLatestCandleAsync(string s, KlineInterval i, CancellationToken ct = default) =>
        (await inner.GetHistoricalDataAsync(s, i, LensTests.At(Held + 60), LensTests.At(Held + 60), ct))[0];
    public Task<bool> IsSymbolValidAsync(string s, CancellationToken ct = default) => inner.IsSymbolValidAsync(s, ct);
    public Task<IReadOnlyList<string>> GetAllSymbolsAsync(CancellationToken ct = default) => inner.GetAllSymbolsAsync(ct);
}

public sealed class LensTests : IAsyncLifetime
{
    /// <summary>
    /// FileEnd lies two days after FileStart.
    /// </summary>
    internal const long FileStart = 1736121600, FileEnd = FileStart + 2 * 86400; // stubs/data/lens/candles.csv: 2 days of 1-minute bars
    /// <summary>
    /// Converts Unix seconds to a UTC DateTime for the fetchers' range arguments.
    /// </summary>
    internal static DateTime At(long seconds) => DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
    /// <summary>
    /// Holds the preferences, favourites and analysis state files; DisposeAsync deletes it.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("lens-tests").FullName;
    readonly Page _page = new();
    WebApplication _app;
    Uri _server;
    LensMarketDataFetcher _fetcher;

    public async Task InitializeAsync()
    {
        (_app, _server) = await StandInApp.StartAsync();
        _fetcher = new LensMarketDataFetcher(new HttpClient { BaseAddress = _server }, new Tokens());
    }

    public async Task DisposeAsync()
    {
        await _app.DisposeAsync();
        // Recursive, because tests leave files in the folder.
        Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public async Task Main_view_model_loads_the_symbol_list_and_keeps_favourites()
    {
        var chart = new LensChartSession(_fetcher, _page);
        var preferences = Path.Combine(_folder, ChartPreferences.FileName);
        // Saved before the model is built, so the constructor reads XRPUSDT on four-hour bars, as
        // the next assertion shows.
        new ChartPreferences("XRPUSDT", KlineInterval.FourHours).Save(preferences);
        // The licence's figures are no part of this test: an empty About stands in their place.
        var model = new MainViewModel(chart, _fetcher, (AboutViewModel)RuntimeHelpers.GetUninitializedObject(typeof(AboutViewModel)), preferences);
        Assert.Equal(KlineInterval.FourHours, model.SelectedTimeframe.Interval);

        // The server's list first; the stored XRPUSDT is not on it, so its chart is refused before any fetch.
        await model.StartAsync();
        Assert.Equal(["BTCUSDT", "ETHUSDT", "SOLUSDT"], model.Symbols);
        // The message reads "XRPUSDT is not in the server's symbol list." in Persian, flagged as
        // an error.
        Assert.Equal(("XRPUSDT در فهرست نمادهای سرور نیست.", true), (model.Status, model.StatusIsError));

        // Lower case and a trailing space: after the toggle ETHUSDT is not a favourite and the
        // stored list holds the other three symbols.
        model.SymbolText = "ethusdt ";
        model.ToggleFavoriteCommand.Execute(null);
        Assert.False(model.IsFavorite);
        Assert.Equal(["BTCUSDT", "SOLUSDT", "XRPUSDT"], FavoriteSymbols.Read(Path.Combine(_folder, FavoriteSymbols.FileName)));
    }

    [Fact]
    public async Task Chart_session_draws_history_older_and_newer_pages_and_the_live_bar()
    {
        var chart = new LensChartSession(new FirstPageMidFile(_fetcher), _page);
        var changes = new List<ChartChange>();
        chart.CandlesChanged += changes.Add;

        var load = await chart.LoadAsync("ETHUSDT", KlineInterval.FiveMinutes, CancellationToken.None);
        // The assertion expects 73 bars: 21,600 seconds over 300-second bars gives 72 steps, plus
        // one bar because both ends of the range count.
        Assert.Equal(new ChartLoad(true, null, 73), load);

        // Loads the page older than the first bar, reaching back to FileStart.
        await chart.LoadOlderAsync(chart.Candles[0].Time, CancellationToken.None);
        Assert.Equal(FileStart, chart.Candles[0].Time);
        await chart.LoadNewerAsync(chart.Candles[^1].Time, CancellationToken.None);
        // 172,800 seconds over 300 gives 576 bars, with no gap or duplicate across the three
        // pages.
        Assert.Equal(576, chart.Candles.Count);
        Assert.Equal(Enumerable.Range(0, 576).Select(i => FileStart + i * 300L), chart.Candles.Select(c => c.Time));
        // Nothing lies before the file, so the page is told that no history remains.
        await chart.LoadOlderAsync(FileStart, CancellationToken.None); // nothing before the file
        Assert.Equal("setNoMoreHistory();", _page.Scripts[^1]);

        // The last five-minute bar opens 300 seconds before FileEnd.
        var tick = await chart.TickAsync(CancellationToken.None);
        Assert.Equal(FileEnd - 300, tick.Latest?.Time);
        // The empty older page raises no change event.
        Assert.Equal([ChartChange.Loaded, ChartChange.Older, ChartChange.Newer, ChartChange.FormingCandle], changes);
        Assert.Equal(2, _page.Scripts.Count(s => s.StartsWith("prependHistory(")));
        Assert.StartsWith("updateCandle(", _page.Scripts[^1]);
    }

    [Fact]
    public async Task Chart_session_redraws_the_held_bar_with_its_final_values_when_the_next_one_opens()
    {
        var chart = new LensChartSession(new HeldBarPolledEarly(_fetcher), _page);
        await chart.LoadAsync("BTCUSDT", KlineInterval.OneMinute, CancellationToken.None);
        // One tick sees the 10:10 bar open.
        await chart.TickAsync(CancellationToken.None);

        // candles.csv, BTCUSDT at 10:09: O 96127, H 96141, L 96043, C 96047; then 10:10 is drawn after it.
        Assert.Equal((HeldBarPolledEarly.Held, 96141m, 96047m), (chart.Candles[^2].Time, chart.Candles[^2].High, chart.Candles[^2].Close));
        // The new bar is drawn after the held one, which now carries the file's final values.
        Assert.Equal(HeldBarPolledEarly.Held + 60, chart.Candles[^1].Time);
    }

    [Fact]
    public async Task Analysis_turns_an_overlay_on_and_draws_it_on_the_page()
    {
        var chart = new LensChartSession(_fetcher, _page);
        var statePath = Path.Combine(_folder, AnalysisState.FileName);
        var problems = new List<string>();
        // Problems are collected; the other callbacks do nothing.
        var analysis = new LensAnalysisViewModel(chart, _page, _fetcher, AnalysisState.Read(statePath), statePath,
            new LastCandleExtremeSettings(), _ => Task.CompletedTask, (_, _) => { });
        analysis.Problem += problems.Add;
        await chart.LoadAsync("BTCUSDT", KlineInterval.FiveMinutes, CancellationToken.None);
        // A load clears gaps, but draws none while ShowGaps is off.
        Assert.True(_page.Ran("clearGaps("));
        Assert.False(_page.Ran("drawGaps("));

        // Setting ShowGaps restyles and draws at once, with no further load.
        analysis.ShowGaps = true;
        Assert.True(_page.Ran("updateFvgStyles("));
        Assert.True(_page.Ran("drawGaps("));
        analysis.Save();
        Assert.True(AnalysisState.Read(statePath).ShowGaps);
        Assert.Empty(problems);
    }

    [Fact]
    public void Analysis_applies_the_saved_display_zone_when_it_is_built()
    {
        var statePath = Path.Combine(_folder, AnalysisState.FileName);
        // Building the view model alone applies the saved Tehran zone to DisplayTimeZoneService's
        // current id.
        new AnalysisState { Sessions = new() { ChartTimezone = DisplayTimeZoneService.TehranId } }.Save(statePath);
        _ = new LensAnalysisViewModel(new LensChartSession(_fetcher, _page), _page, _fetcher, AnalysisState.Read(statePath), statePath,
            new LastCandleExtremeSettings(), _ => Task.CompletedTask, (_, _) => { });
        Assert.Equal(DisplayTimeZoneService.TehranId, DisplayTimeZoneService.CurrentId);
    }

    [Fact]
    public void Lmg_projection_reaches_the_page_as_a_render_script()
    {
        var lmg = new LiquidityMssGapDebuggerViewModel(new LiquidityMssGapSeedLoader(),
            new LiquidityMssGapPublicFeed(new LensLmgFeedEndpointResolver(_server)), new LiquidityStructureSwingSource());
        // The market lookup answers Linear with a 0.1 tick; any error message fails the test.
        _ = new LensLmgChart(lmg, new LensChartSession(_fetcher, _page), _page, _fetcher,
            _ => Task.FromResult(new LmgMarket("Linear", 0.1m)), _ => { }, message => Assert.Fail(message));

        // The debugger publishes from its UI-thread step, which needs WPF; its own event is raised here instead.
        var ready = (Action<LiquidityReplayProjectionV1>)typeof(LiquidityMssGapDebuggerViewModel)
            .GetField(nameof(lmg.ProjectionReady), BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(lmg)!;
        // Invokes the event's delegate, read by reflection from its private field of the same
        // name.
        ready(LiquidityReplayProjectionV1.CreateUnconfigured("replay-7", "v1", DateTimeOffset.FromUnixTimeSeconds(FileEnd), ["policy"]));

        // Display options are sent just before the render script.
        Assert.StartsWith("window.BELVEMEX.liquidityMssGap.setDisplayOptions(", _page.Scripts[^2]);
        Assert.StartsWith("window.BELVEMEX.liquidityMssGap.render(", _page.Scripts[^1]);
        Assert.Contains("replay-7", _page.Scripts[^1]);
    }
}

/// <summary>
/// Pure rules, checked without a server.
/// </summary>
public class RuleTests
{
    [Fact]
    public void Analysis_state_reads_back_what_it_wrote_clamped_and_falls_back_on_a_damaged_file()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("lens-state").FullName, "analysis.json");
        // A lookback of 50 reads back as 20, a null Mss as a value, and an empty timeframe list as
        // the defaults.
        new AnalysisState { ShowOrderBlocks = true, RecentTrendLookbackCount = 50, Mss = null, MultiTimeframe = new() { TimeFrameConfigs = [] } }.Save(path);
        var read = AnalysisState.Read(path);
        Assert.True(read.ShowOrderBlocks);
        Assert.Equal(20, read.RecentTrendLookbackCount);
        Assert.NotNull(read.Mss);
        Assert.Equal(new MtfOrderBlockSettings().TimeFrameConfigs.Select(c => c.Interval), read.MultiTimeframe.TimeFrameConfigs.Select(c => c.Interval));

        // A file that does not parse reads back as default state.
        File.WriteAllText(path, "{ broken");
        Assert.False(AnalysisState.Read(path).ShowOrderBlocks);
        Directory.Delete(Path.GetDirectoryName(path)!, recursive: true);
    }

    [Fact]
    public void Status_shows_tehran_time_and_the_kill_zone_on_new_york_time()
    {
        var monday = new DateTime(2025, 1, 6, 0, 0, 0, DateTimeKind.Utc);
        // 12:00 UTC plus 3:30 gives 15:30 in Tehran.
        Assert.Equal("15:30:00", LensStatus.TehranClock(monday.AddHours(12)));
        Assert.Equal((true, "کیل‌زون لندن تا 13:30"), LensStatus.KillZone(monday.AddHours(8))); // 03:00 in New York
        // 17:00 UTC falls outside every window; the next one named is New York afternoon at 21:30
        // Tehran time.
        Assert.Equal((false, "بیرون از کیل‌زون · بعدی نیویورک عصر ساعت 21:30"), LensStatus.KillZone(monday.AddHours(17)));
        // With these end minutes, midnight UTC is inside no window and no next window is named.
        var none = new KillZoneWindows { LondonEndMinutes = 120, NewYorkEndMinutes = 420, NewYorkPmEndMinutes = 780, AsiaEndMinutes = 1140 };
        Assert.Equal((false, "بیرون از کیل‌زون"), LensStatus.KillZone(monday, none));
    }

    [Fact]
    public void Chart_page_messages_are_read_only_when_whole()
    {
        // A fractional timestamp is cut to whole seconds.
        Assert.Equal(new ChartMessage(ChartMessage.Older, 1736121600), ChartMessage.Parse("""{"type":"loadMoreHistory","beforeTimestamp":1736121600.5}"""));
        // A numeric message becomes its text.
        Assert.Equal(new ChartMessage(ChartMessage.Error, 0, "42"), ChartMessage.Parse("""{"type":"chartError","message":42}"""));
        Assert.Equal("L1", ChartMessage.Parse("""{"type":"liquidityMssGapFocus","levelId":"L1"}""")?.Text);
        // Empty text, an array, broken JSON, a zero timestamp, an empty level id and an unknown
        // type each yield null.
        foreach (var bad in new[] { "", "[1]", "{ not json", """{"type":"loadNewerHistory","afterTimestamp":0}""", """{"type":"liquidityMssGapSelected","levelId":""}""", """{"type":"other"}""" })
            Assert.Null(ChartMessage.Parse(bad));
    }

    [Fact]
    public void Lmg_feed_resolves_bybit_mainnet_spot_and_linear_on_the_servers_scheme()
    {
        // An https base gives wss, with the market type in lower case in the path.
        var resolver = new LensLmgFeedEndpointResolver(new Uri("https://127.0.0.1:5443/"));
        Assert.Equal(new Uri("wss://127.0.0.1:5443/ws/lens/public/linear"), resolver.Resolve(new("bybit", "Linear", "BTCUSDT", 1)).Endpoint);
        // An http base without a port gives ws with port 80 written out; the exchange matches in
        // either case.
        Assert.Equal(new Uri("ws://127.0.0.1:80/ws/lens/public/spot"), new LensLmgFeedEndpointResolver(new Uri("http://127.0.0.1/")).Resolve(new("BYBIT", "Spot", "SOLUSDT", 1)).Endpoint);
        // Another exchange, Testnet, and a lower-case market type are each refused.
        foreach (var refused in new LiquidityMssGapFeedContext[] { new("BINANCE", "Linear", "X", 1), new("BYBIT", "Linear", "X", 1, Environment: "Testnet"), new("BYBIT", "spot", "X", 1) })
            Assert.False(resolver.Resolve(refused).IsAvailable);
    }
}
