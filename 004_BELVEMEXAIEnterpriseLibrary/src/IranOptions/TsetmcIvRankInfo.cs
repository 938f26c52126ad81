namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Implied-volatility rank for a single underlying over a trailing lookback window.
/// </summary>
public sealed record TsetmcIvRankInfo(
    decimal? CurrentIv,
    decimal? Rank,
    decimal? Percentile,
    int HistoryDays,
    string Reason
);
