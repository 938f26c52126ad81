using System.Text.Json.Nodes;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.StandIn;
using Xunit;
using static Library.Options.Tests.StandInFixture;

namespace Library.Options.Tests;

[Collection("stand-in")]
public sealed class MarketDataTests(StandInFixture f)
{
    [Fact]
    public void MarketWatchParse_ReadsPairsAndRefusesTheRowWithoutStrike()
    {
        var text = File.ReadAllText(Path.Combine(StandInApp.DataFolder, "tsetmc", "marketwatch-2.json"));
        var r = TsetmcMarketWatchParser.Parse(text, Now);

        Assert.True(r.IsSuccess);
        Assert.Equal(2, r.Snapshot!.Pairs.Count);
        // Parsing still succeeds when a row lacks strikePrice; that row is reported at index 2
        // (the third row, since indexes are zero-based, see the duplicate at index 4 further down)
        // instead of failing the document.
        Assert.Equal(new TsetmcRefusedRow(2, TsetmcParseFailure.MissingField, "strikePrice"), Assert.Single(r.Refused));
        var p = r.Snapshot.Pairs[0];
        Assert.Equal((Zob, "ذوب", 5000m, 1000, new DateOnly(2026, 2, 25)), (p.UnderlyingInsCode, p.UnderlyingName, p.Strike, p.ContractSize, p.ExpiryDate));
        Assert.Equal(5200m, p.UnderlyingPrice);
        Assert.True(p.Call.IsCall && !p.Put.IsCall);
        Assert.Equal("ضذوب2001", p.Call.Ticker);
    }

    [Fact]
    public async Task LocalMarketData_ServesUnderlyingsChainAndTickersFromTheStandIn()
    {
        var time = new FixedTime(Now);
        // The market-data facade and its fetch route share one FixedTime, so the freshness of
        // every answer is judged at Now and comes out Live.
        var data = new TsetmcLocalOptionMarketData(new TsetmcDirectFetchRoute(f.Http, time, baseUrl: f.RelayBase), time);

        var underlyings = await data.GetUnderlyingsAsync();
        // Underlyings come back ordered by name, and خودرو has 4 call/put pairs, which is why its
        // chain below holds 8 contracts.
        Assert.Equal(["خودرو", "ذوب"], underlyings.Select(u => u.Name));
        Assert.Equal(4, underlyings[0].PairCount);

        var chain = await data.GetChainAsync("خودرو");
        Assert.Equal(8, chain.Count);
        // Chain symbols take the form underlying code, expiry as yyyyMMdd, strike, then C or P;
        // the first is the 2800 call.
        Assert.Equal($"{Khodro}-{Served(2026, 2, 18):yyyyMMdd}-2800-C", chain[0].Symbol);

        var tickers = await data.GetTickersAsync("ذوب");
        Assert.Equal(4, tickers.Count);
        // Unlike the raw mapper tickers checked in the DTO test, tickers from this facade carry
        // implied volatility.
        Assert.All(tickers, t => Assert.False(t.IvMissing));
        Assert.Equal(TsetmcFreshnessState.Live, data.LastAnswer!.Freshness);
        Assert.True(data.LastAnswer.PricingValid);
    }

    [Fact]
    public async Task FailoverRoute_MovesOnWhenTheFirstRouteFails()
    {
        var time = new FixedTime(Now);
        // The "nowhere" path answers 404, which makes this route fail on every call.
        var broken = new TsetmcDirectFetchRoute(f.Http, time, "broken", new Uri(f.Base, "nowhere").ToString());
        var good = new TsetmcDirectFetchRoute(f.Http, time, "relay", f.RelayBase);
        var failover = new TsetmcFailoverFetchRoute([broken, good], time);

        var got = await failover.FetchAsync(MarketWatchScope.Bourse, default);

        Assert.True(got.IsSuccess);
        Assert.Equal("relay", got.Route);
        // After the broken route fails, the failover remembers the relay as its preferred route.
        Assert.Equal("relay", failover.Preferred);
        Assert.Equal(4, TsetmcMarketWatchParser.Parse(got.Text!, got.ReceivedAtUtc).Snapshot!.Pairs.Count);

        var bothDown = await new TsetmcFailoverFetchRoute([broken], time).FetchAsync(MarketWatchScope.All, default);
        // With only the broken route left, the failover passes on that route's own failure kind
        // and status code.
        Assert.Equal((TsetmcFetchFailure.HttpStatus, 404), (bothDown.Failure, bothDown.StatusCode));

        // Fetches every six minutes from the later route do not put off the first route's return.
        var first = new Switched("first");
        var back = new TsetmcFailoverFetchRoute([first, good], time);
        await back.FetchAsync(MarketWatchScope.Bourse, default);
        time.Now += TimeSpan.FromMinutes(6);
        await back.FetchAsync(MarketWatchScope.Bourse, default);
        (first.Up, time.Now) = (true, time.Now + TimeSpan.FromMinutes(6));
        Assert.Equal("first", (await back.FetchAsync(MarketWatchScope.Bourse, default)).Route);
    }

    /// <summary>A route that refuses until it is brought up.</summary>
    sealed class Switched(string name) : ITsetmcFetchRoute
    {
        /// <summary>
        /// Public and mutable so the test can switch the route on partway through; while false,
        /// every fetch fails with HttpStatus and no text.
        /// </summary>
        public bool Up;
        public string Name => name;
        /// <summary>
        /// Answers synchronously with the epoch as its receive time; when up, it returns "{}" as
        /// the body.
        /// </summary>
        public Task<TsetmcFetchResult> FetchAsync(MarketWatchScope scope, CancellationToken cancellationToken) => Task.FromResult(new TsetmcFetchResult
            { Route = name, ReceivedAtUtc = DateTime.UnixEpoch, Text = Up ? "{}" : null, Failure = Up ? null : TsetmcFetchFailure.HttpStatus });
    }

    [Fact]
    public void DtoMapperAndPricedTickers_ProjectTheSnapshot()
    {
        // Instruments come out in call-then-put order per strike, priced in IRR with a contract
        // size of 1000.
        var instruments = TsetmcDtoMapper.ToInstruments(f.Snapshot, Khodro);
        Assert.Equal(["Call", "Put"], instruments.Take(2).Select(i => i.OptionsType));
        Assert.Equal(("خودرو", "IRR", 1000m, "ضخود1001"), (instruments[0].BaseCoin, instruments[0].SettleCoin, instruments[0].ContractSize!.Value, instruments[0].DisplayName));
        Assert.Equal(Served(2026, 2, 18), instruments[0].AnalysisSymbol!.ExpiryDate);

        var raw = TsetmcDtoMapper.ToTickers(f.Snapshot, Khodro);
        // The plain mapper only copies quotes, so every ticker is flagged as missing both IV and
        // greeks.
        Assert.All(raw, t => Assert.True(t.IvMissing && t.GreeksMissing));

        // BuildWithReasons returns a reason with each priced ticker, so a ticker without IV can
        // still be told apart from a failed solve.
        var priced = TsetmcPricedTickers.BuildWithReasons(f.Snapshot, Khodro, Now, IranOptionPricingSettings.Default);
        var call2800 = priced[0].Ticker;
        Assert.Equal(IranOptionIvExclusion.None, priced[0].Reason);
        Assert.InRange(call2800.MarkIv, 0.40m, 0.50m);
        Assert.InRange(call2800.Delta, 0.5m, 1m);
        // The 3200 put has no bid: a one-sided book carries no implied volatility.
        Assert.Equal(IranOptionIvExclusion.OneSidedBook, priced[5].Reason);
    }

    [Fact]
    public async Task BestLimitsAndDailyCloses_ParseTheStandInAnswers()
    {
        var book = TsetmcBestLimits.Parse("17914401175772326",
            await f.Http.GetStringAsync(f.Local(TsetmcBestLimits.Url("17914401175772326"))), Now);
        Assert.Equal([1, 2, 3], book.Levels.Select(l => l.Number));
        Assert.Equal((316m, 328m, 20m), (book.BestBid, book.BestAsk, book.BestBidQuantity));

        var json = await f.Http.GetStringAsync(f.Local(TsetmcDailyCloses.Url(Khodro)));
        var closes = TsetmcDailyCloses.Parse(json);
        Assert.Equal(30, closes.Count);
        // The newest close falls on the served day before Now, so the series ends at the last
        // finished session.
        Assert.Equal((Served(2026, 1, 10), 2950m), closes[^1]);
        var bars = TsetmcDailyBars.Parse(json);
        // Bars parsed from the same JSON must carry exactly the closes that TsetmcDailyCloses
        // reads.
        Assert.Equal(closes.Select(c => c.Close), bars.Select(b => b.Close));
        Assert.Null(TsetmcDailyBars.AverageValue(bars.TakeLast(3).ToList())); // three bars are short of the five days
    }

    [Fact]
    public async Task HistoricalVolatility_FromTheDailyCloses()
    {
        var closes = TsetmcDailyCloses.Parse(await f.Http.GetStringAsync(f.Local(TsetmcDailyCloses.Url(Khodro))));
        var hv = IranHistoricalVolatility.Compute(closes, IranHvWindow.ThreeMonths)!;
        // 30 closes give 29 log returns, and the window runs from the first close to the last.
        Assert.Equal((29, closes[0].Date, closes[^1].Date), (hv.Returns, hv.From, hv.To));
        Assert.InRange(hv.Volatility, 0.2, 0.6);
        Assert.Equal("۳ ماهه", IranHistoricalVolatility.Label(IranHvWindow.ThreeMonths));
    }

    [Fact]
    public void IvHistory_AtmIvAndRank()
    {
        var atm = TsetmcHistory.AtmIv(f.Snapshot, Khodro, Served(2026, 1, 11), Now, IranOptionPricingSettings.Default)!;
        Assert.Equal((Served(2026, 2, 18), 3000m, 3000m), (atm.Expiry, atm.Strike, atm.UnderlyingPrice));
        Assert.InRange(atm.AtmIv, 0.40m, 0.44m);

        // 12 contracts across the whole snapshot: 8 for خودرو (4 pairs) plus 4 for ذوب.
        Assert.Equal(12, TsetmcHistory.Contracts(f.Snapshot, Served(2026, 1, 11), Now, IranOptionPricingSettings.Default).Count);
        // At Now the session is still open, so there is no closed trade date yet; three hours
        // later the same snapshot yields the day.
        Assert.Null(TsetmcHistory.ClosedTradeDate(f.Snapshot));
        Assert.Equal(Served(2026, 1, 11), TsetmcHistory.ClosedTradeDate(f.Snapshot with { ObservedAtUtc = Now.AddHours(3) }));

        // The history holds 0.20 through 0.39 in 0.01 steps. Rank = (0.35 − 0.20) / (0.39 − 0.20)
        // = 78.9. Percentile = 15 of the 20 values lie below 0.35, which gives 75.
        var rank = TsetmcHistory.Rank(0.35m, Enumerable.Range(0, 20).Select(i => 0.20m + i * 0.01m));
        Assert.Equal((78.9m, 75m), (rank.Rank!.Value, rank.Percentile!.Value));
        // Two history points are not enough, so no rank is given.
        Assert.Null(TsetmcHistory.Rank(0.35m, [0.3m, 0.4m]).Rank);
    }

    [Fact]
    public void Freshness_LiveStaleClosedAndHoliday()
    {
        // The snapshot was observed at Now: 30 seconds later it is Live, 2 minutes later Stale,
        // and 4 hours later the session has ended.
        Assert.Equal(TsetmcFreshnessState.Live, TsetmcFreshness.Evaluate(f.Snapshot, Now.AddSeconds(30)).State);
        Assert.Equal(TsetmcFreshnessState.Stale, TsetmcFreshness.Evaluate(f.Snapshot, Now.AddMinutes(2)).State);
        Assert.Equal(TsetmcFreshnessState.MarketClosed, TsetmcFreshness.Evaluate(f.Snapshot, Now.AddHours(4)).State);
        // This overload takes times and a decimal instead of a snapshot; with the decimal at zero,
        // the day is flagged as a likely holiday.
        Assert.True(TsetmcFreshness.Evaluate(Now, 0m, Now.AddSeconds(10)).LikelyHoliday);
    }

    [Fact]
    public void DisplayUnit_RescalesRialsToTomans()
    {
        // Rescaling by 1/RialsPerToman divides prices by 10, which takes strike 2800 to 280.
        var tickers = TsetmcDisplayUnit.Rescale(f.Tickers, 1 / TsetmcDisplayUnit.RialsPerToman);
        Assert.Equal($"{Khodro}-{Served(2026, 2, 18):yyyyMMdd}-280-C", tickers[0].Symbol);
        Assert.Equal(f.Tickers[0].Bid1Price / 10, tickers[0].Bid1Price);
        // Gamma is a second derivative in price: scaling both value and price by 0.1 gives 0.1 /
        // 0.1², so gamma grows tenfold.
        Assert.Equal(f.Tickers[0].Gamma * 10, tickers[0].Gamma);
        var chain = TsetmcDisplayUnit.Rescale(f.Chain, 0.1m);
        Assert.Equal(280m, chain[0].AnalysisSymbol!.Strike);
        // A factor of 1 returns the same list instance, with no copy.
        Assert.Same(f.Chain, TsetmcDisplayUnit.Rescale(f.Chain, 1m));
    }

    [Fact]
    public void TehranClockAndJalaliDates()
    {
        Assert.True(TehranMarketClock.IsSessionOpen(Now));
        // Thursday 2026-01-15 is not a trading day, even though 07:00 UTC falls inside session
        // hours on other days.
        Assert.False(TehranMarketClock.IsSessionOpen(new DateTime(2026, 1, 15, 7, 0, 0, DateTimeKind.Utc))); // Thursday
        Assert.Equal(new DateTime(2026, 2, 18, 9, 0, 0, DateTimeKind.Utc), TehranMarketClock.ExpiryUtc(new DateOnly(2026, 2, 18)));
        // From 2026-01-11 to 2026-02-18 is 20 + 18 = 38 calendar days, and both dates are shifted
        // by the same Moved.
        Assert.Equal(38, TehranMarketClock.CalendarDaysLeft(Served(2026, 2, 18), Now));
        Assert.Equal("1405/01/01", TsetmcJalali.Format(new DateOnly(2026, 3, 21)));
        Assert.True(TsetmcJalali.TryParse("1404/11/29", out var d) && TsetmcJalali.Format(d) == "1404/11/29");
        Assert.False(TsetmcJalali.TryParse("1404/13/01", out _));
    }

    // ---- error paths ----

    static JsonObject GoodRow() => (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(StandInApp.DataFolder, "tsetmc", "marketwatch-1.json")))!["instrumentOptMarketWatch"]![0]!.DeepClone();

    /// <summary>
    /// Wraps any rows, including none, under the instrumentOptMarketWatch root that the parser
    /// requires.
    /// </summary>
    static string Watch(params JsonObject[] rows) => new JsonObject { ["instrumentOptMarketWatch"] = new JsonArray(rows) }.ToJsonString();

    [Fact]
    public void MarketWatchParse_RefusesBadDocumentsAndSkipsBadRows()
    {
        // Document-level failures give a Failure and no pairs: non-JSON text, a missing root, and
        // an empty row array.
        Assert.Equal(TsetmcParseFailure.NotJson, TsetmcMarketWatchParser.Parse("<html>", Now).Failure);
        Assert.Equal(TsetmcParseFailure.MissingRoot, TsetmcMarketWatchParser.Parse("{\"rows\":[]}", Now).Failure);
        Assert.Equal(TsetmcParseFailure.EmptyMarketWatch, TsetmcMarketWatchParser.Parse(Watch(), Now).Failure);

        var wrongKind = GoodRow();
        wrongKind["strikePrice"] = "2800";
        // A strike sent as a string is a wrong field kind; when it is the only row, the whole
        // parse fails with no snapshot.
        var only = TsetmcMarketWatchParser.Parse(Watch(wrongKind), Now);
        Assert.Equal(TsetmcParseFailure.WrongFieldKind, only.Failure);
        Assert.Null(only.Snapshot);

        var zeroStrike = GoodRow();
        zeroStrike["strikePrice"] = 0;
        var badDate = GoodRow();
        badDate["endDate"] = "20260231";
        var negative = GoodRow();
        negative["pMeDem_P"] = -1;
        // Row-level problems only skip the row. Zero strike, 31 February and a negative value are
        // dropped, and the second copy of the good row is dropped as a duplicate, leaving one
        // pair.
        var r = TsetmcMarketWatchParser.Parse(Watch(GoodRow(), zeroStrike, badDate, negative, GoodRow()), Now);
        Assert.Single(r.Snapshot!.Pairs);
        Assert.Equal([TsetmcRowProblem.NonPositiveStrike, TsetmcRowProblem.BadDate, TsetmcRowProblem.NegativeNumber, TsetmcRowProblem.DuplicateContract],
            r.Snapshot.Skipped.Select(s => s.Problem));
        // The duplicate is the fifth row, so Skipped indexes are zero-based.
        Assert.Equal(4, r.Snapshot.Skipped[^1].Index);
    }

    [Fact]
    public async Task LocalMarketData_ThrowsWhenTheSourceFailsOrTheUnderlyingIsUnknown()
    {
        var time = new FixedTime(Now);
        var dead = new TsetmcLocalOptionMarketData(new TsetmcDirectFetchRoute(f.Http, time, baseUrl: new Uri(f.Base, "nowhere").ToString()), time);
        // A failing source surfaces as TsetmcSourceUnavailableException, and the failure time is
        // recorded from the shared clock.
        await Assert.ThrowsAsync<TsetmcSourceUnavailableException>(() => dead.GetUnderlyingsAsync());
        Assert.Equal(Now, dead.LastFailedAtUtc);

        var live = new TsetmcLocalOptionMarketData(new TsetmcDirectFetchRoute(f.Http, time, baseUrl: f.RelayBase), time);
        // A reachable source with no such underlying throws InvalidOperationException, not the
        // source exception.
        await Assert.ThrowsAsync<InvalidOperationException>(() => live.GetChainAsync("فولاد"));
        // The constructor itself refuses this plain-http base URL.
        Assert.Throws<ArgumentException>(() => new TsetmcDirectFetchRoute(f.Http, time, baseUrl: "http://127.0.0.1/x"));
    }
}
