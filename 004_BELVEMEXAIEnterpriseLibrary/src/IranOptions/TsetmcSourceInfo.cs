namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>What the TSETMC source determined about one underlying: its code, name, number of option pairs and last price.</summary>
public sealed record TsetmcUnderlyingInfo(string InsCode, string Name, int PairCount, decimal LastPrice);

/// <summary>The second answer a snapshot read produced, held beside the chain rather than inside it.</summary>
/// <remarks>
/// The tickers stay a pure projection; this carries what the projection cannot say — the route that was
/// taken, the instant the data describes, the freshness judgement, the risk-free rate in force and its
/// date, whether dividends were excluded and whether the pricing is valid.
/// </remarks>
public sealed record TsetmcAnswerInfo(
    string Route,
    DateTime? ObservedAtUtc,
    TsetmcFreshnessState? Freshness,
    bool LikelyHoliday,
    decimal? RiskFreeRate,
    DateOnly? RateSetOn,
    bool DividendsExcluded,
    bool PricingValid);
