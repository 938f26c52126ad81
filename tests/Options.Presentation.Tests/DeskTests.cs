/*
 * Runs the options desk view models against a local HTTPS server of option market-watch data, read
 * through the library's direct fetch route with the clock fixed at TsetmcStandIn.Now. One server
 * per test class is shared through IClassFixture. Each server test loads a fresh chain in rials,
 * builds a spread with CallSpread or by hand, and checks builder metrics, links, unit switches,
 * leg moves or the scanner. The matrix, payoff-clipping and leg-editor tests use only the Leg
 * helper and no server.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.StandIn;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Options.Presentation.Tests;

/// <summary>The TSETMC stand-in on 127.0.0.1 read through the library's own relay route and market data.</summary>
public sealed class TsetmcStandIn : IAsyncLifetime
{
    /// <summary>Whole weeks the stand-in moves its TSETMC dates today (its rows stand as of the day it runs).</summary>
    public static readonly int Moved = TsetmcRoutes.DaysMoved(DateTime.UtcNow);
    /// <summary>A Tehran session morning before the stand-in's expiries (2026-02-18 and 2026-03-18 as served today).</summary>
    public static readonly DateTime Now = new DateTime(2026, 1, 10, 6, 0, 0, DateTimeKind.Utc).AddDays(Moved);
    /// <summary>
    /// Held so DisposeAsync can stop the server; it stays null if startup never completed.
    /// </summary>
    WebApplication? _app;
    public ITsetmcOptionMarketData Data { get; private set; } = null!;

    /// <summary>
    /// Fixes the clock that both the fetch route and the market data read, so expiries are judged
    /// at Now, not at the real time.
    /// </summary>
    sealed class FixedTime : TimeProvider { public override DateTimeOffset GetUtcNow() => Now; }

    public async Task InitializeAsync()
    {
        (_app, var baseAddress) = await StandInApp.StartAsync(https: true);
        var http = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == StandInApp.Certificate.Thumbprint,
        });
        var time = new FixedTime();
        // Data reads the option market watch from the server's endpoint through the library's
        // route class, sharing the fixed clock.
        Data = new TsetmcLocalOptionMarketData(new TsetmcDirectFetchRoute(http, time, "stand-in",
            new Uri(baseAddress, "api/Instrument/GetInstrumentOptionMarketWatch").ToString()), time);
    }

    public async Task DisposeAsync() { if (_app is not null) await _app.DisposeAsync(); }

    /// <summary>A loaded chain of the first underlying (خودرو), prices in rials.</summary>
    public async Task<OptionChainViewModel> ChainAsync()
    {
        // Prices show in rials, and the chain's clock is the fixed Now.
        var chain = new OptionChainViewModel(Data, null, () => Now) { ShowRial = true };
        // Underlyings load before the chain, which then loads for the underlying left selected,
        // the first one.
        await chain.LoadIranUnderlyingsAsync();
        await chain.LoadChainAsync();
        return chain;
    }
}

/// <summary>
/// The primary constructor receives the shared fixture, which xUnit creates once for all tests in
/// the class.
/// </summary>
public sealed class DeskTests(TsetmcStandIn standIn) : IClassFixture<TsetmcStandIn>
{
    [Fact]
    public async Task Builder_adds_legs_from_the_chain_prices_the_payoff_and_encodes_a_link()
    {
        var chain = await standIn.ChainAsync();
        var builder = new OptionStrategyBuilderViewModel(chain, standIn.Data);
        builder.ClearWorkspace();

        // Strikes[0] and Strikes[1] are the 2800 and 3000 calls, per CallSpread's summary.
        OptionQuote low = chain.Strikes[0].Call, mid = chain.Strikes[1].Call;
        builder.AddLegFromChain(mid.Symbol, OrderSide.Sell, 0m, 0m, 0m);
        Assert.Empty(builder.Workspace.Legs); // a contract with no executable price is refused
        // A buy enters at the ask and a sell at the bid, as the link below shows.
        builder.AddLegFromChain(low.Symbol, OrderSide.Buy, low.Bid, low.Ask, low.Mark);
        builder.AddLegFromChain(mid.Symbol, OrderSide.Sell, mid.Bid, mid.Ask, mid.Mark);

        Assert.Equal(2, builder.Workspace.Legs.Count);
        Assert.All(builder.Workspace.Legs, l => Assert.Equal(1000m, l.Quantity)); // one contract of 1000 shares
        var m = builder.Metrics!;
        // A long 2800/3000 call spread at a debit: the most it loses is the debit, the most it
        // makes is the 200 strike width times 1000 shares less the debit, and it breaks even at
        // 2800 plus the debit per share.
        Assert.True(m.IsPayoffValid && m.NetEntryCost > 0m);
        Assert.Equal(m.NetEntryCost, m.MaxLoss);
        Assert.Equal(200m * 1000m - m.NetEntryCost, m.MaxProfit);
        Assert.Equal(2800m + m.NetEntryCost / 1000m, Assert.Single(m.BreakEvens).Price);
        Assert.True(builder.PayoffData!.HasCurve);
        Assert.True(builder.MatrixData!.HasData);

        string? link = null;
        builder.ClipboardWriter = text => link = text;
        builder.CopyStructureLink();
        // The link holds the underlying, its spot 3000, and for each leg the symbol, side letter,
        // 1000 shares, an empty field and the entry price, with legs joined by semicolons.
        Assert.Equal($"BLZSW1|خودرو|3000|{low.Symbol},B,1000,,{low.Ask},0;{mid.Symbol},S,1000,,{mid.Bid},0", link);
        // A second builder reads the link back through an injected reader instead of the
        // clipboard.
        var copy = new OptionStrategyBuilderViewModel(chain, standIn.Data) { ClipboardReader = () => link! };
        copy.LoadStructureLinkFromClipboard();
        Assert.Equal(builder.Workspace.Legs.Select(l => l.Symbol), copy.Workspace.Legs.Select(l => l.Symbol));
    }

    [Fact]
    public async Task Builder_rescales_freeform_strikes_on_a_unit_switch()
    {
        var chain = await standIn.ChainAsync();
        var builder = CallSpread(chain);
        // Switching the chain to toman divides prices by ten, and the builder follows without a
        // reload.
        chain.ShowRial = false;
        // In toman: the 2800 strike is 280, plus the net debit 33.6 - 18.8.
        Assert.Equal(294.8m, Assert.Single(builder.Metrics!.BreakEvens).Price);
    }

    [Fact]
    public async Task Builder_keeps_its_own_spot_when_the_chain_shows_another_underlying()
    {
        var chain = await standIn.ChainAsync();
        var builder = CallSpread(chain);
        var loaded = new TaskCompletionSource();
        // QuotesUpdated fires when the new underlying's quotes arrive; the completion source lets
        // the test await that.
        chain.QuotesUpdated += () => loaded.TrySetResult();
        chain.SelectedUnderlying = "ذوب";
        await loaded.Task;
        // 2800 + (336 - 188) = 2948, against خودرو's 3000 rather than ذوب's 5200.
        Assert.Equal("2,948 (-1.73%)", builder.BreakEvenText);
    }

    [Fact]
    public async Task Builder_gives_a_leg_moved_on_the_chart_its_mid()
    {
        var builder = CallSpread(await standIn.ChainAsync());
        // Leg 1 is the sold 3000 call, and MoveLeg returns the strike it settled on; the legging
        // cost then totals 13,500, from 336 - 326 = 10 on the bought leg and 114.5 - 111 = 3.5 on
        // the sold one.
        Assert.Equal(3200m, builder.MoveLeg(1, 3200m));
        // 2800 bought at 336 against a mid of (316 + 336) / 2, 3200 sold at 111 against (111 + 118) / 2; 1000 shares.
        Assert.Equal((10m + 3.5m) * 1000m, builder.Metrics!.LeggingCostUsd);
    }

    [Fact]
    public async Task Scanner_scans_the_chain_and_resorts_its_rows()
    {
        var chain = await standIn.ChainAsync();
        var builder = new OptionStrategyBuilderViewModel(chain, standIn.Data);
        // Dates and times come from the fixed Now, so expiries resolve the same on any run day.
        var scanner = new OptionScannerViewModel(chain, standIn.Data, builder, null,
            () => DateOnly.FromDateTime(TsetmcStandIn.Now), () => TsetmcStandIn.Now);
        OptionViewOnlyDesk.Apply(builder, scanner);
        // Selects every strategy family and widens the delta and return-on-risk filters so that
        // most candidates pass.
        foreach (var family in scanner.Families) family.IsSelected = true;
        scanner.ShortDeltaMin = "0.01";
        scanner.ShortDeltaMax = "0.99";
        scanner.LongDeltaMin = "0.01";
        scanner.LongDeltaMax = "0.99";
        scanner.MinReturnOnRisk = "0.01";

        await scanner.ScanAsync();

        Assert.Equal(OptionScanState.Results, scanner.State);
        Assert.True(scanner.Rows.Count >= 2, scanner.StatusMessage);
        // Before any sort is chosen, rows come sorted by return on risk, highest first.
        Assert.Equal(scanner.Rows.Select(r => r.Candidate.ReturnOnRisk).OrderByDescending(x => x), scanner.Rows.Select(r => r.Candidate.ReturnOnRisk));
        // Every row's first expiry is the nearer one served, shifted by the same whole weeks as
        // Now.
        Assert.All(scanner.Rows, r => Assert.Equal(new DateOnly(2026, 2, 18).AddDays(TsetmcStandIn.Moved), r.Candidate.Plan.Expiries[0]));

        // Choosing MaxProfit re-sorts the rows, renumbers ranks from 1 and selects the top row; a
        // missing MaxProfit sorts as 0.
        scanner.SelectedSort = scanner.SortOptions.Single(o => o.Sort == OptionScanSort.MaxProfit);
        Assert.Equal(scanner.Rows.Select(r => r.Candidate.Metrics.MaxProfit ?? 0).OrderByDescending(x => x),
            scanner.Rows.Select(r => r.Candidate.Metrics.MaxProfit ?? 0));
        Assert.Equal(Enumerable.Range(1, scanner.Rows.Count), scanner.Rows.Select(r => r.Rank));
        Assert.Same(scanner.Rows[0], scanner.SelectedRow);

        // A scan cancelled while the balance refresh is still awaited ends as cancelled, not running.
        scanner.RefreshFreeBalanceAsync = ct => Task.Delay(Timeout.Infinite, ct);
        var pending = scanner.ScanAsync();
        scanner.CancelScan();
        await pending;
        Assert.Equal(OptionScanState.Idle, scanner.State);
    }

    [Fact]
    public void Matrix_presentation_rows_run_top_strike_first_in_the_chosen_unit()
    {
        // One long 100-strike leg of quantity 100 at a premium of 5, so the cost is 500.
        var ws = OptionStrategyWorkspace.Empty("X", 100m).AddLeg(Leg(100m, OrderSide.Buy, 5m));
        var metrics = OptionWorkspaceStats.Compute(ws);
        var asOf = ws.Legs[0].Expiry.AddDays(-20);
        var matrix = OptionTimeMatrixBuilder.Build(ws, asOf, [80m, 90m, 100m, 110m, 120m, 150m], 20m, 5);

        var view = OptionMatrixPresentationBuilder.Build(matrix, OptionPnlUnit.Usd, metrics);

        Assert.True(view.HasData);
        // Rows run highest strike first, and 150 is not among them.
        Assert.Equal(["120", "110", "100", "90", "80"], view.Rows.Select(r => r.StrikeText));
        Assert.Equal(matrix.Dates.Count, view.ColumnHeaders.Count);
        // At expiry (last column) the long 100 call is worth its intrinsic less the 5 paid.
        Assert.Equal("1,500", view.Rows[0].Cells[^1].Text);
        // At 80 the call expires worthless, so the loss is the premium of 5 times 100.
        Assert.Equal("-500", view.Rows[4].Cells[^1].Text);
        // Cells before expiry carry the ≈ prefix.
        Assert.StartsWith("≈ ", view.Rows[0].Cells[0].Text);
        Assert.Contains("سود/زیان دلاری", view.Title);

        var percent = OptionMatrixPresentationBuilder.Build(matrix, OptionPnlUnit.PercentOfCost, metrics);
        Assert.Equal("300", percent.Rows[0].Cells[^1].Text); // 1,500 on a cost of 500
        // An empty spot list gives a matrix with no data.
        Assert.False(OptionMatrixPresentationBuilder.Build(OptionTimeMatrixBuilder.Build(ws, asOf, [], 20m), OptionPnlUnit.Usd, metrics).HasData);
    }

    [Fact]
    public void Payoff_geometry_clips_the_curve_to_the_view_range()
    {
        OptionPayoffPoint[] curve = [new(80m, -10m), new(100m, -10m), new(120m, 10m)];

        // At 90 the flat segment gives -10; at 110, halfway up the rise from -10 to 10, it gives
        // 0; the inner point at 100 is kept as it is.
        var clipped = OptionPayoffGeometry.Clip(curve, 90m, 110m);

        Assert.Equal([(90m, -10m), (100m, -10m), (110m, 0m)], clipped.Select(p => (p.Spot, p.Profit)));
        // A range wholly outside the curve yields no points.
        Assert.Empty(OptionPayoffGeometry.Clip(curve, 130m, 140m));
    }

    [Fact]
    public void Leg_editor_edits_a_leg_and_refuses_an_empty_quantity()
    {
        var editor = new OptionLegEditorViewModel(Leg(100m, OrderSide.Buy, 5m), []);

        // Sets quantity 3 and a custom entry of 4.5, then flips the side from Buy to Sell.
        editor.QuantityText = "3";
        editor.CustomEntryText = "4.5";
        editor.Flip();
        Assert.True(editor.CanConfirm && editor.IsCustomEntryActive);
        var edited = editor.BuildResult().Leg!;
        Assert.Equal((3m, 4.5m, OrderSide.Sell), (edited.Quantity, edited.CustomEntryPrice!.Value, edited.Side));

        editor.QuantityText = "";
        Assert.False(editor.CanConfirm);
        // An empty quantity gets no verdict, null, while 0 is marked invalid.
        Assert.Null(editor.QuantityIsValid);
        editor.QuantityText = "0";
        Assert.False(editor.QuantityIsValid);

        editor.Remove();
        // After Remove the result carries true and no leg.
        Assert.Equal(new OptionLegEditorResult(true, null), editor.BuildResult());
    }

    /// <summary>A freeform 2800/3000 call spread of one contract: 2800 bought at its ask, 3000 sold at its bid.</summary>
    OptionStrategyBuilderViewModel CallSpread(OptionChainViewModel chain)
    {
        var builder = new OptionStrategyBuilderViewModel(chain, standIn.Data);
        builder.ClearWorkspace();
        OptionQuote low = chain.Strikes[0].Call, mid = chain.Strikes[1].Call;
        builder.AddLegFromChain(low.Symbol, OrderSide.Buy, low.Bid, low.Ask, low.Mark);
        builder.AddLegFromChain(mid.Symbol, OrderSide.Sell, mid.Bid, mid.Ask, mid.Mark);
        return builder;
    }

    /// <summary>
    /// Builds a leg of quantity 100 with the premium as bid, ask and mark and an implied volatility
    /// of 0.4.
    /// </summary>
    static OptionWorkspaceLeg Leg(decimal strike, OrderSide side, decimal premium) => OptionWorkspaceLeg.Create(
        TsetmcOptionSymbol.Compose("1", new DateOnly(2026, 6, 1), strike, true), side, 100m, premium,
        bid: premium, ask: premium, mark: premium, markIv: 0.4m, underlyingLabel: "X");
}
