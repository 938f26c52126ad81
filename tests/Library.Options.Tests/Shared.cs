using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.StandIn;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Library.Options.Tests;

sealed class FixedTime(DateTime utc) : TimeProvider
{
    public DateTime Now { get; set; } = utc;
    public override DateTimeOffset GetUtcNow() => new(Now, TimeSpan.Zero);
}

/// <summary>The https stand-in for TSETMC, started once, and the snapshot/chain it serves.</summary>
public sealed class StandInFixture : IAsyncLifetime
{
    /// <summary>Whole weeks the stand-in moves its TSETMC dates today (its rows stand as of the day it runs).</summary>
    public static readonly int Moved = TsetmcRoutes.DaysMoved(DateTime.UtcNow);
    /// <summary>Sunday 2026-01-11 as served today, 10:30 in Tehran: the session is open.</summary>
    public static readonly DateTime Now = new DateTime(2026, 1, 11, 7, 0, 0, DateTimeKind.Utc).AddDays(Moved);
    public const string Khodro = "65883838195688438", Zob = "44818950263583523";

    /// <summary>A date of the files in stubs/data/tsetmc/ as the stand-in serves it today.</summary>
    public static DateOnly Served(int year, int month, int day) => new DateOnly(year, month, day).AddDays(Moved);

    WebApplication _app = null!;
    public Uri Base { get; private set; } = null!;
    public HttpClient Http { get; } = new(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == StandInApp.Certificate.Thumbprint,
    });

    /// <summary>Relay base at which the stand-in serves TSETMC's option market watch, one scope per trailing segment.</summary>
    public string RelayBase => new Uri(Base, "api/Instrument/GetInstrumentOptionMarketWatch").ToString();

    /// <summary>A TSETMC address re-aimed at the stand-in (same path).</summary>
    public Uri Local(string tsetmcUrl) => new(Base, new Uri(tsetmcUrl).PathAndQuery);

    public TsetmcOptionSnapshot Snapshot { get; private set; } = null!;
    public IReadOnlyList<OptionInstrumentDto> Chain { get; private set; } = null!;
    public IReadOnlyList<OptionTickerDto> Tickers { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        (_app, Base) = await StandInApp.StartAsync(https: true);
        var got = await new TsetmcDirectFetchRoute(Http, new FixedTime(Now), baseUrl: RelayBase).FetchAsync(MarketWatchScope.All, default);
        Snapshot = TsetmcMarketWatchParser.Parse(got.Text!, got.ReceivedAtUtc).Snapshot!;
        Chain = TsetmcDtoMapper.ToInstruments(Snapshot, Khodro);
        Tickers = TsetmcPricedTickers.Build(Snapshot, Khodro, Now, IranOptionPricingSettings.Default);
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

[CollectionDefinition("stand-in")]
public sealed class StandInCollection : ICollectionFixture<StandInFixture>;
