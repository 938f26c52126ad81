using System.Net.Http.Json;
using App.Core;
using App.OptionPayoff;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Licensing;
using BELVEMEX.StandIn;
using MemoryUtilities;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace IranOption.Tests;

/// <summary>
/// The desk as the program builds it once a licence is active, fed by the TSETMC stand-in on 127.0.0.1
/// (market watch through the library's relay route, closes and best limits through the desk's history source).
/// </summary>
public sealed class StandIn : IAsyncLifetime
{
    /// <summary>Whole weeks the stand-in moves its TSETMC dates today (its rows stand as of the day it runs).</summary>
    public static readonly int Moved = TsetmcRoutes.DaysMoved(DateTime.UtcNow);
    /// <summary>A Tehran session morning before the stand-in's expiries (2026-02-18 and 2026-03-18 as served today).</summary>
    public static readonly DateTime Now = new DateTime(2026, 1, 10, 6, 0, 0, DateTimeKind.Utc).AddDays(Moved);
    WebApplication? _app;
    public Uri Address { get; private set; } = null!;
    public HttpClient Http { get; private set; } = null!;
    public ITsetmcOptionMarketData Data { get; private set; } = null!;
    public Clock Time { get; } = new(Now);

    public async Task InitializeAsync()
    {
        (_app, Address) = await StandInApp.StartAsync(https: true);
        Http = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == StandInApp.Certificate.Thumbprint,
        });
        Data = new TsetmcLocalOptionMarketData(new TsetmcDirectFetchRoute(Http, Time, "stand-in",
            new Uri(Address, "api/Instrument/GetInstrumentOptionMarketWatch").ToString()), Time)
        {
            Pricing = IranOptionPricingSettings.Default with { PriceEachSide = true }, // as App.OnStartup builds it
        };
    }

    public async Task DisposeAsync() { if (_app is not null) await _app.DisposeAsync(); }

    /// <summary>A desk with its startup load done: the first underlying's chain, in rials.</summary>
    internal async Task<OptionDeskViewModel> DeskAsync()
    {
        var settings = new DeskSettings(Path.Combine(Path.GetTempPath(), "iro-" + Guid.NewGuid().ToString("N"), DeskSettings.FileName));
        var desk = new OptionDeskViewModel(Data, settings, "42", Time, new TsetmcHistorySource(Http, Time, Address));
        await desk.LoadStartupAsync(CancellationToken.None);
        return desk;
    }

    /// <summary>A bear call spread on the loaded chain: 2800 call sold, 3000 call bought, one contract each.</summary>
    internal static OptionStrategyWorkspace BearCallSpread(OptionDeskViewModel desk)
    {
        var (low, mid) = (desk.Chain.Strikes[0].Call, desk.Chain.Strikes[1].Call);
        desk.Strategy.ClearWorkspace();
        desk.Strategy.AddLegFromChain(low.Symbol, OrderSide.Sell, low.Bid, low.Ask, low.Mark);
        desk.Strategy.AddLegFromChain(mid.Symbol, OrderSide.Buy, mid.Bid, mid.Ask, mid.Mark);
        return desk.Strategy.Workspace;
    }
}

/// <summary>A clock the test moves by hand.</summary>
public sealed class Clock(DateTime start) : TimeProvider
{
    public DateTimeOffset At = start;
    public override DateTimeOffset GetUtcNow() => At;
    public override long GetTimestamp() => At.UtcTicks;
    public override long TimestampFrequency => TimeSpan.TicksPerSecond;
}

public sealed class DeskTests(StandIn f) : IClassFixture<StandIn>
{
    [Fact]
    public async Task Desk_loads_the_chain_from_the_stand_in_and_refreshes_it()
    {
        var desk = await f.DeskAsync();
        Assert.Equal(["خودرو", "ذوب"], desk.Chain.Underlyings);
        Assert.Equal("خودرو", desk.Chain.SelectedUnderlying);
        Assert.Equal([2800m, 3000m, 3200m], desk.Chain.Strikes.Select(r => r.Strike));
        Assert.Equal(new DateOnly(2026, 2, 18).AddDays(StandIn.Moved), desk.Chain.SelectedExpiry); // the nearest expiry
        Assert.Same(desk.Chain.Strikes[1], desk.Chain.AtmRow);
        Assert.True(desk.Chain.Strikes[0].IsCallItm && desk.Chain.Strikes[2].IsPutItm);
        int updates = 0;
        desk.Chain.QuotesUpdated += () => updates++;
        await desk.RefreshAllAsync(CancellationToken.None);
        Assert.Equal(1, updates);
        Assert.Equal(3, desk.Chain.Strikes.Count);
        // The window's clock tick re-reads the source's answer into the header.
        desk.RefreshClock();
        Assert.Equal(FeedStatus.Live, desk.Header.State);
        Assert.Equal("بازار باز", desk.Market);

        // Contract figures are asked by instrument code. The 2800 call's five-day average traded value (closingprice.csv):
        // (561,600 + 827,500 + 386,400 + 287,100 + 652,000) / 5.
        await desk.LabChain.LoadAverageValuesAsync(CancellationToken.None);
        Assert.Equal(542_920m, desk.LabChain.BuildOptionRow(desk.Chain.Strikes[0], isCall: true).Numbers["Average5"]);
        // The contract page reads its book (bestlimits.csv), then the underlying's candles.
        await desk.ContractPage.OpenAsync(desk.Chain.Strikes[0], isCall: true, CancellationToken.None);
        Assert.Equal(("17914401175772326", 316m, 328m), (desk.ContractPage.Book!.InsCode, desk.ContractPage.Book.BestBid, desk.ContractPage.Book.BestAsk));
        Assert.Equal(30, desk.ContractPage.Bars.Count);
    }
}

public sealed class LabTests(StandIn f) : IClassFixture<StandIn>
{
    [Fact]
    public async Task Chain_figures_give_a_rows_theoretical_price_iv_and_the_max_pain_row()
    {
        var desk = await f.DeskAsync();
        await desk.LabChain.LoadVolatilityAsync(CancellationToken.None);
        Assert.NotNull(desk.LabChain.Volatility);

        var atm = desk.Chain.Strikes[1];
        var call = desk.LabChain.BuildOptionRow(atm, isCall: true);
        Assert.Equal("ضخود1002", call.Ticker);
        Assert.True(call.Numbers["Theoretical"] is > 0m and < 3000m);
        // At the money: no intrinsic value; the premium is the book's mid (188 + 199) / 2, all of it time value.
        Assert.Equal((0m, 193.5m, 3193.5m), (call.Numbers["Intrinsic"], call.Numbers["TimeValue"], call.Numbers["Breakeven"]));
        Assert.Equal(200m, desk.LabChain.BuildOptionRow(desk.Chain.Strikes[0], isCall: true).Numbers["Intrinsic"]); // 3000 - 2800
        Assert.Equal((193m - 189m) / 189m, call.ChangeValue);
        // Max pain: open interest 1000/2500, 1500/3000, 2000/500 at 2800/3000/3200 pays least at 3000.
        Assert.Equal(3000m, Assert.Single(desk.Chain.Strikes, desk.LabChain.IsMaxPainRow).Strike);
    }

    [Fact]
    public void Strike_label_heads_the_premiums_and_marks_only_the_atm_row()
    {
        // Names, strike, premiums behind "پرمیوم", then "ATM" on the at-the-money row alone.
        var call = new OptionContract("ضخود1002", "193", true);
        Assert.Equal<IReadOnlyList<string>>([["ضخود1002"], ["3,000"], ["پرمیوم", "193"], ["ATM"]], new StrikeLabel([call], "3,000", true).Parts);
        Assert.Equal<IReadOnlyList<string>>([["ضخود1002"], ["3,200"], ["پرمیوم", "193"]], new StrikeLabel([call], "3,200", false).Parts);
    }

    [Fact]
    public async Task Margin_and_returns_of_a_two_leg_structure()
    {
        var desk = await f.DeskAsync();
        var workspace = StandIn.BearCallSpread(desk);
        var margin = desk.MarginModel.Compute(workspace).Margin!;
        var part = Assert.Single(margin.Rial.Parts);
        Assert.Equal(TsetmcMarginRule.CreditSpread, part.Rule);
        Assert.Equal(200m * 1000m, margin.Rial.Total);
        Assert.True(margin.Rial.IfEveryShortNaked > margin.Rial.Total);

        // Below both strikes the spread keeps its credit; capital is the margin plus premium paid less premium received.
        var at = desk.Returns.At(workspace, 2700m)!;
        decimal credit = (316m - 199m) * 1000m;
        Assert.Equal(credit, at.ExpiryPnl);
        Assert.Equal(200_000m - credit, at.Capital);
        Assert.Equal(credit / (200_000m - credit), at.Returns.ToExpiry);
        // Today the sold call, marked from its bid IV, still holds time value: less than the whole credit is made.
        Assert.True(at.TodayPnl is > 0m and < 117_000m, $"today's P&L {at.TodayPnl}");

        string sold = workspace.Legs.Single(l => l.Side == OrderSide.Sell).Symbol;
        desk.Margins.SetRial(sold, 150_000m);
        Assert.True(desk.Returns.IsSatisfied(new OptionPairKey(sold)));
        Assert.Equal(150_000m - credit, desk.Returns.At(workspace, 2700m)!.Capital);
    }

    [Fact]
    public async Task Lab_matrix_prices_each_rung_of_the_ladder_by_date()
    {
        // The matrix window's table holds WPF colours, so this runs the plain steps it is built from.
        var desk = await f.DeskAsync();
        var workspace = StandIn.BearCallSpread(desk);
        var today = desk.TehranToday;
        var ladder = PayoffCalculator.BuildStrikeLadder(workspace.UnderlyingPrice, 15, workspace.ActiveLegs.Select(l => l.Strike));
        Assert.Equal(15, ladder.Count);
        Assert.Contains(2800m, ladder);
        var matrix = OptionTimeMatrixBuilder.Build(workspace, today, ladder, 15.0001m, PayoffCalculator.MaxDateColumns, 1.0);
        Assert.Equal(new DateOnly(2026, 2, 18).AddDays(StandIn.Moved), matrix.Dates[^1]);
        var metrics = desk.Strategy.Metrics!;
        int top = matrix.Strikes.Count - 1;
        Assert.Equal((316m - 199m) * 1000m, matrix.At(0, matrix.Dates.Count - 1).Pnl);
        // Above both strikes, at expiry, the loss is the width less the credit, shown against the credit as the most it can make.
        decimal loss = (316m - 199m - 200m) * 1000m;
        Assert.Equal(loss, matrix.At(top, matrix.Dates.Count - 1).Pnl);
        Assert.Equal(Math.Round(loss / metrics.MaxProfit!.Value * 100m, 2), PayoffCalculator.ToDisplayValue(loss, PayoffCalculator.Units[^1], metrics, null));
    }

    [Fact]
    public void A_percent_cell_rounds_half_away_from_zero_and_ends_in_the_percent_sign()
    {
        // −12.5 percent of cost: −13, then "٪" (U+066A).
        Assert.Equal("-13\u066A", PayoffCalculator.FormatValue(-12.5m, PayoffCalculator.Units[1]));
    }
}

public sealed class RadarAndNamingTests(StandIn f) : IClassFixture<StandIn>
{
    [Fact]
    public async Task Radar_choices_lead_to_a_scan_of_the_chain()
    {
        // The wizard's commands need WPF's command manager, so this runs the steps its scan takes with its own choices.
        var desk = await f.DeskAsync();
        var goal = desk.Radar.Goals.Single(c => c.Value == RadarGoal.CapitalGain).Value;
        var outlook = desk.Radar.Outlooks.Single(c => c.Value == RadarOutlook.MildBullish).Value;
        var risk = desk.Radar.Risks.Single(c => c.Value == RadarRisk.Conservative).Value;
        var advice = OptionRadarAdvisor.Advise(goal, outlook, risk);
        Assert.Equal(OptionStrategyKind.BullCallSpread, advice.Picks[0].Kind);

        var today = desk.TehranToday;
        var feed = new Dictionary<DateOnly, IReadOnlyList<OptionTickerDto>>();
        foreach (var expiry in desk.Chain.AnalysisContracts.Select(c => c.AnalysisSymbol!.ExpiryDate).Distinct().Where(d => d > today).Order())
            feed[expiry] = desk.Chain.ToAnalysisUnit(await f.Data.GetTickersAsync(desk.Chain.SelectedUnderlying, OptionSymbol.ToExpDate(expiry)));
        var result = OptionRadarScanner.Scan(advice.Picks, desk.Chain.SelectedUnderlying, desk.Chain.AnalysisContracts, feed,
            desk.Chain.AnalysisUnderlyingPrice, desk.Strategy.ContractSize, today);
        var rows = result.Top.Select((c, i) => new CandidateRowView(c, new OptionScanRow(c.Scan, i + 1,
            viewOnlyContractSize: desk.Strategy.ContractSize, moneyUnit: desk.Chain.AnalysisMoneyUnit), v => v.ToString())).ToList();
        Assert.NotEmpty(rows);
        Assert.Equal(result.Top.Max(c => c.LiquidityScore), result.Top[0].LiquidityScore);
        Assert.All(rows, r => Assert.Contains(r.Candidate.Scan.Plan.Definition.Kind, advice.Picks.Select(p => p.Kind)));
        Assert.Equal("1", rows[0].Rank);
        Assert.Equal(desk.Radar.BuildWorkspace(rows[0].Candidate.Scan.Plan).ActiveLegs.Count, rows[0].Candidate.Scan.Plan.Legs.Count);
    }

    [Fact]
    public async Task Matcher_and_classifier_name_a_structure()
    {
        var desk = await f.DeskAsync();
        var workspace = StandIn.BearCallSpread(desk);
        var definition = StrategyMatcher.FindDefinition(workspace)!;
        Assert.Equal(OptionStrategyKind.BearCallSpread, definition.Kind);
        Assert.Equal($"خودرو - {definition.PersianName}: 2,800، 3,000", desk.Strategy.WorkspaceTitleText);
        Assert.Equal(StrategyClassifier.Down, StrategyClassifier.GetCachedTag(definition));
        Assert.False(StrategyClassifier.IsSkewed(definition)); // the bought call covers the sold one
    }
}

public sealed class LicenceTests(StandIn f) : IClassFixture<StandIn>
{
    [Fact]
    public async Task Monitor_locks_once_its_offline_grace_has_passed()
    {
        // The stand-in refuses every session: each check is a transport fault, counted as offline.
        using var http = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == StandInApp.Certificate.Thumbprint,
        }) { BaseAddress = f.Address };
        var clock = new Clock(StandIn.Now);
        var monitor = new LicenseMonitor("IROLIC1-0", async (licence, ct) =>
        {
            (await http.PostAsJsonAsync(LicenseProduct.IranOption.SessionRoute, new { license = licence, devicePublicKey = "", nonce = "", proof = "" }, ct))
                .EnsureSuccessStatusCode();
            return null;
        }, clock);
        var locked = new List<string>();
        var states = new List<string>();
        monitor.Locked += locked.Add;
        monitor.StateChanged += states.Add;

        await monitor.CheckAsync(CancellationToken.None);
        clock.At += LicenseMonitor.Grace - TimeSpan.FromMinutes(1);
        await monitor.CheckAsync(CancellationToken.None);
        Assert.Empty(locked);
        Assert.Equal(2, states.Count);

        clock.At += TimeSpan.FromMinutes(1);
        await monitor.CheckAsync(CancellationToken.None);
        await monitor.CheckAsync(CancellationToken.None);
        Assert.Single(locked);
    }

    [Fact]
    public async Task Pins_guards_and_refusals()
    {
        Assert.True(KeyVerifier.VerifyKeyHash(LicenseAuthority.ProductionPublicKey, KeyVerifier.AuthoritySha256));
        Assert.True(KeyVerifier.VerifyKeyHash(LensServerAuthority.PublicKey, KeyVerifier.ServerSha256));
        Assert.False(KeyVerifier.VerifyKeyHash(LensServerAuthority.PublicKey, KeyVerifier.AuthoritySha256));
        // Pinned keys alone pass nothing: the text must carry the authority's signature, the server's grant must be in force.
        var info = new LicenseInfo("IROLIC1-0", LicenseAuthority.ProductionPublicKey, LensServerAuthority.PublicKey, () => null);
        Assert.False(AuthorityGuard.IsAuthorityValid(info));
        Assert.False(ServerGuard.IsServerValid(info));
        Assert.True(ServerGuard.IsServerValid(new LicenseInfo("", [], LensServerAuthority.PublicKey, () => DateTimeOffset.UtcNow)));
        Assert.False(ServerGuard.IsServerValid(new LicenseInfo("", [], LensServerAuthority.PublicKey, () => DateTimeOffset.UtcNow - ServerGuard.Slack)));

        // A licence refusal locks at once, and only once.
        var monitor = new LicenseMonitor("IROLIC1-0", (_, _) => Task.FromResult<string?>(LicenseStatusCodes.LicenseExpired));
        int locks = 0;
        monitor.Locked += _ => locks++;
        await monitor.CheckAsync(CancellationToken.None);
        await monitor.CheckAsync(CancellationToken.None);
        Assert.Equal(1, locks);
    }
}
