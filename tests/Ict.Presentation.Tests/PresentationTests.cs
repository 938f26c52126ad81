/*
 * Exercises the chart presentation layer against a synthetic hourly wave built by Bars.Wave.
 * Overlay recipes turn bars into gaps, swings, order blocks and shifts, and IctOverlayJson
 * serializes them for the chart page. The page's HTML must define every function that the C#
 * script builders call. Other tests pin candle JSON, last-candle extreme levels, the static
 * swing-strength broadcaster, display time zones, settings files redirected to a test folder, and
 * a liquidity-setup view model driven through a stub host. The swing-strength test resets shared
 * static state before and after use, and the settings test deletes its folder in a finally block.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Chart;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using Xunit;

namespace Ict.Presentation.Tests;

static class Bars
{
    /// <summary>
    /// Unix seconds; every bar time below is an offset from it, 3600 per hourly bar and 86400 per
    /// day.
    /// </summary>
    public const long Start = 1_736_121_600; // 2025-01-06 00:00 UTC

    /// <summary>Hourly bars of a wave that climbs with sharp legs, so gaps, swings, blocks and shifts form.</summary>
    public static List<CandleDto> Wave(int count = 240)
    {
        var bars = new List<CandleDto>();
        // Each bar opens at the previous close, so bodies join without gaps; the first bar opens
        // at 100.
        var close = 100m;
        for (var i = 0; i < count; i++)
        {
            var open = close;
            // A sine with a period of about 44 bars, a drift of 0.05 a bar, and a 4-point jump on
            // every 29th bar to force sharp legs. For i = 0 the sine and the drift are zero, so
            // the first close is 100 + 4 = 104.
            close = Math.Round(100m + (decimal)(12 * Math.Sin(i / 7.0) + i * 0.05 + (i % 29 == 0 ? 4 : 0)), 2);
            // Parsed as ((i * 7) % 5) * 0.1, so wicks cycle between 0.2 and 0.6; i = 1 gives 7 % 5
            // = 2 and a wick of 0.4.
            var wick = 0.2m + i * 7 % 5 * 0.1m;
            // The wick extends the body on both sides, so the first bar is open 100, high 104.2,
            // low 99.8, close 104, volume 10.
            bars.Add(new CandleDto(Start + i * 3600L, open, Math.Max(open, close) + wick, Math.Min(open, close) - wick, close, 10));
        }
        return bars;
    }
}

public class OverlayTests
{
    [Fact]
    public void Recipes_and_json_draw_gaps_structure_order_blocks_and_shifts()
    {
        var bars = Bars.Wave();
        // The bars are passed alongside the gaps so the JSON can carry each gap's mitigation.
        var gaps = JsonDocument.Parse(IctOverlayJson.SerializeGapsWithMitigationToJson(IctOverlayRecipes.FairValueGaps(bars), bars)).RootElement;
        Assert.True(gaps.GetArrayLength() > 0);
        Assert.Contains(gaps.EnumerateArray(), g => g.GetProperty("type").GetString() is "Bullish" or "Bearish" && g.GetProperty("topPrice").GetDouble() > g.GetProperty("bottomPrice").GetDouble());

        var points = IctOverlayRecipes.MarketStructure(bars, 3, 0m);
        var structure = JsonDocument.Parse(IctOverlayJson.SerializeMarketStructureToJson(points)).RootElement;
        Assert.Contains(structure.EnumerateArray(), p => p.GetProperty("type").GetString() is "HH" or "HL" or "LH" or "LL");
        Assert.All(structure.EnumerateArray(), p => Assert.Contains(p.GetProperty("markerPosition").GetString(), new[] { "aboveBar", "belowBar" }));
        // The point computed from the bars after the last structure point must differ in type from
        // that last point; reading Value also fails the test if no point is computed.
        var forming = IctOverlayJson.ComputeFormingLegPoint(bars, points);
        Assert.NotEqual(points[^1].Type, forming!.Value.Type);

        var obSettings = new OrderBlockVisualSettings();
        var blocks = JsonDocument.Parse(IctOverlayJson.SerializeOrderBlocksToJson(IctOverlayRecipes.OrderBlocks(bars, 3, obSettings, 0m), obSettings)).RootElement;
        Assert.True(blocks.GetArrayLength() > 0);
        Assert.Equal("background", blocks[0].GetProperty("renderOrder").GetString());

        var mssSettings = new MssVisualSettings();
        var shifts = IctOverlayRecipes.MarketStructureShifts(bars, KlineInterval.OneHour, mssSettings);
        var mss = JsonDocument.Parse(IctOverlayJson.SerializeMssToJson(shifts, mssSettings)).RootElement;
        Assert.True(mss.GetArrayLength() > 0);
        Assert.Equal("background", mss[0].GetProperty("renderOrder").GetString());
        // Each shift box is serialized with its high h and low l; h may equal l but never fall
        // below it.
        Assert.True(mss[0].GetProperty("h").GetDouble() >= mss[0].GetProperty("l").GetDouble());

        // Every timeframe gets the same hourly bars, so the test only checks that one trend comes
        // back per timeframe, not that the trends differ.
        var trend = IctOverlayRecipes.MultiTimeframeTrend(
            IctOverlayRecipes.TrendTimeframes.ToDictionary(interval => interval, _ => (IReadOnlyList<CandleDto>)bars), 3);
        Assert.Equal(IctOverlayRecipes.TrendTimeframes.Count, trend.TimeframeTrends.Count);
    }

    [Fact]
    public void Every_chart_script_calls_a_function_the_page_defines()
    {
        var page = AnalysisChartPage.Html();
        Assert.Contains(ChartLibrary.Placeholder, page);
        Assert.Contains("id=\"chart-container\"", page);
        Assert.Contains("window.BELVEMEX.liquidityMssGap = Object.freeze", page); // LiquidityMssGapChartScript.Content
        Assert.Contains("var chart = ", page); // the globals the LMG script draws through
        Assert.Contains("var candlestickSeries = ", page);
        // Invokes every public static method of IctChartScripts by reflection, passing true for
        // each bool parameter and the string "[]" for any other, so a new script builder is
        // covered without editing the test.
        var scripts = typeof(IctChartScripts).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Select(m => (string)m.Invoke(null, m.GetParameters().Select(p => p.ParameterType == typeof(bool) ? (object)true : "[]").ToArray())!)
            .Concat(["loadHistory([])", "setLogo('x')", "setLogoPlacement({})"]);
        // The regex takes the identifier before the first parenthesis, so loadHistory([]) must
        // find "function loadHistory(" in the page.
        foreach (var script in scripts)
            Assert.Contains("function " + Regex.Match(script, @"^(\w+)\(").Groups[1].Value + "(", page);
        // Message names the page must contain as single-quoted string literals.
        foreach (var message in new[] { "loadMoreHistory", "loadNewerHistory", "chartError", "liquidityMssGapSelected", "liquidityMssGapFocus" })
            Assert.Contains("'" + message + "'", page);
        // Inlining swaps the placeholder for the bundled charting library, whose text contains its
        // name.
        var inlined = ChartLibrary.InlineBuiltIn(page);
        Assert.DoesNotContain(ChartLibrary.Placeholder, inlined);
        Assert.Contains("Lightweight Charts", inlined);
    }

    [Fact]
    public void Chart_candle_json_is_lower_case_seconds_and_numbers()
    {
        var bar = new CandleDto(Bars.Start, 1.5m, 2.25m, 1m, 2m, 7m);
        // Volume 7 is left out, time stays in seconds, and decimals print without trailing zeros,
        // so 1m becomes 1.
        Assert.Equal($"{{\"time\":{Bars.Start},\"open\":1.5,\"high\":2.25,\"low\":1,\"close\":2}}", ChartCandleJson.Candle(bar));
        // A with-expression gives a second bar one minute later; the array must hold both.
        Assert.Equal(2, JsonDocument.Parse(ChartCandleJson.Candles([bar, bar with { Time = Bars.Start + 60 }])).RootElement.GetArrayLength());
    }

    [Fact]
    public void Last_candle_extremes_come_from_the_newest_closed_bar()
    {
        var days = new List<CandleDto> { new(Bars.Start, 10, 12, 9, 11, 1), new(Bars.Start + 86400, 11, 15, 8, 14, 1), new(Bars.Start + 2 * 86400, 14, 20, 1, 19, 1) };
        // The as-of time is one hour into the third day, so that day is still open and the second
        // day (high 15, low 8) is the newest closed bar.
        var levels = LastCandleExtremeLevels.FromSeries("1D", days, DateTimeOffset.FromUnixTimeSeconds(Bars.Start + 2 * 86400 + 3600));
        // The high level comes before the low.
        Assert.Equal([15m, 8m], levels.Select(l => l.Price));
        Assert.Equal([LastCandleExtremeSide.High, LastCandleExtremeSide.Low], levels.Select(l => l.Side));
        Assert.Empty(LastCandleExtremeLevels.FromSeries("1W", days, DateTimeOffset.FromUnixTimeSeconds(Bars.Start + 3 * 86400)));
        // 4H is not accepted as a timeframe and throws even with valid days.
        Assert.Throws<ArgumentOutOfRangeException>(() => LastCandleExtremeLevels.FromSeries("4H", days, DateTimeOffset.UtcNow));
    }

    [Fact]
    public void Swing_strength_is_clamped_and_broadcast_once_per_change()
    {
        // The service keeps static state, so it is reset before and after the test to keep other
        // tests independent of it.
        SwingStrengthService.ResetForTests();
        var receiver = new StrengthReceiver();
        SwingStrengthService.Register(receiver);
        // 99 is clamped to Max and reported as a change; the receiver's first value, 20, shows
        // that Max is 20.
        Assert.True(SwingStrengthService.Apply(99));
        // Applying the already-clamped value is no change: it returns false and broadcasts
        // nothing.
        Assert.False(SwingStrengthService.Apply(20));
        // A new deviation counts as a change and rounds to two places, 0.555 to 0.56; it
        // broadcasts the unchanged strength 20 again, giving the second entry.
        Assert.True(SwingStrengthService.ApplyDeviation(0.555m));
        Assert.Equal(SwingStrengthService.Max, SwingStrengthService.Current);
        Assert.Equal(0.56m, SwingStrengthService.DeviationPercent);
        Assert.Equal([20, 20], receiver.Seen);
        SwingStrengthService.ResetForTests();
    }

    /// <summary>
    /// Records every strength the service broadcasts, in order.
    /// </summary>
    sealed class StrengthReceiver : SwingStrengthService.IReceiver
    {
        public List<int> Seen { get; } = [];
        public void OnSwingStrengthChanged(int strength) => Seen.Add(strength);
    }

    [Fact]
    public void Display_time_zone_resolves_formats_and_falls_back_to_utc()
    {
        var summer = new DateTimeOffset(2025, 7, 1, 12, 0, 0, TimeSpan.Zero);
        // In July New York is on daylight time, UTC-4.
        Assert.Equal(TimeSpan.FromHours(-4), DisplayTimeZoneService.ToDisplay(summer, DisplayTimeZoneService.NewYorkId).Offset);
        // Tehran is UTC+3:30, so noon UTC formats as 15:30.
        Assert.Equal("15:30", DisplayTimeZoneService.Format(summer, "HH:mm", DisplayTimeZoneService.TehranId));
        // An unknown time-zone id resolves to UTC rather than throwing.
        Assert.Equal(TimeZoneInfo.Utc, DisplayTimeZoneService.Resolve("Nowhere/Unknown"));
    }
}

public class SettingsTests
{
    [Fact]
    public async Task Visual_settings_save_and_load_through_the_settings_file()
    {
        // Redirects every settings file to a folder named for this test project; the finally block
        // removes it.
        AnalysisSettingsFolder.Use("BELVEMEX.Ict.Presentation.Tests");
        try
        {
            var logo = new ChartLogoSettings { Position = ChartLogoPosition.BottomLeft, Size = 999, Opacity = 0.3 };
            Assert.True(await ChartLogoSettings.SaveAsync(logo));
            var loaded = ChartLogoSettings.Load();
            // Size 999 comes back as 400, so the size is capped on save or load; position and
            // opacity round-trip unchanged.
            Assert.Equal((ChartLogoPosition.BottomLeft, 400, 0.3), (loaded.Position, loaded.Size, loaded.Opacity));

            var extremes = new LastCandleExtremeSettings { Enabled = false };
            // Index 1 of the default timeframes is 1W, as the assertions below confirm.
            extremes.Timeframes[1].Color = "#123456";
            Assert.True(await LastCandleExtremeSettings.SaveAsync(extremes));
            var back = LastCandleExtremeSettings.Load();
            Assert.False(back.Enabled);
            Assert.Equal(["1D", "1W"], back.Timeframes.Select(t => t.Timeframe));
            Assert.Equal("#123456", back.Timeframes[1].Color);

            File.WriteAllText(LmgDisplaySettings.FilePath, "{ not json");
            Assert.True(LmgDisplaySettings.Load().ShowLines); // an unreadable file reads as the defaults
        }
        finally
        {
            // Deletes the whole redirected folder, found from the logo file's directory, even when
            // an assertion has failed.
            Directory.Delete(Path.GetDirectoryName(ChartLogoSettings.FilePath)!, true);
        }
    }
}

public class LiquiditySetupTests
{
    /// <summary>
    /// Stub host with a fixed one-hour interval over the given bars, no fetcher, no LMG levels and
    /// no higher-timeframe order blocks; it records logged messages and drops status text.
    /// </summary>
    sealed class Host(List<CandleDto> bars) : ILiquiditySetupHost
    {
        public List<string> Logged { get; } = [];
        public KlineInterval ChartInterval => KlineInterval.OneHour;
        public IReadOnlyList<CandleDto>? ChartCandles => bars;
        public string Symbol => "BTCUSDT";
        public IMarketDataFetcher? Fetcher => null;
        public IEnumerable<LiquidityLevelProjectionV1> LmgLevels => [];
        public IReadOnlyDictionary<KlineInterval, List<OrderBlockDto>> HigherTimeframeOrderBlocks => new Dictionary<KlineInterval, List<OrderBlockDto>>();
        public SessionVisualSettings SessionSettings { get; } = new();
        public void Log(string message) => Logged.Add(message);
        public void ShowStatus(string message) { }
    }

    [Fact]
    public void Evaluation_through_the_host_publishes_stages_and_a_title()
    {
        // Worked out by hand: 20 hourly bars, each one higher than the last, leave no confirmed swing, so there is no
        // trend: the first stage fails, none passes, and the kill-zone stage is off as the panel's filter is by default.
        var climb = Enumerable.Range(0, 20).Select(i => new CandleDto(Bars.Start + i * 3600L, 100 + i, 101.5m + i, 99.5m + i, 101 + i, 10)).ToList();
        var host = new Host(climb);
        var setup = new LiquiditySetupViewModel(host);
        setup.EvaluateLiquiditySetup();
        Assert.Empty(host.Logged);
        Assert.Equal("روند مشخص نیست", setup.LiquiditySetupStateTitle);
        Assert.Equal(["fail", "wait", "wait", "wait", "off", "wait"], setup.LiquiditySetupStages.Select(s => s.StatusKey));
        Assert.Equal("۰ از ۵ مرحله", setup.LiquiditySetupProgressText);

        // With only ten bars the stage list stays empty rather than showing failed stages.
        var few = new LiquiditySetupViewModel(new Host(Bars.Wave(10)));
        few.EvaluateLiquiditySetup();
        Assert.Empty(few.LiquiditySetupStages);
    }

}
