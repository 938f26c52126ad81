namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Where the current day's ATM IV stands against the underlying's own
/// history. Percentile is a second estimate, not a duplicate: rank
/// uses the high/low range and moves sharply on one outlying day, percentile
/// counts how many observed days were below today.
/// </summary>
public sealed record TsetmcIvRank(
    decimal? CurrentIv,
    decimal? Rank,
    decimal? Percentile,
    int HistoryDays,
    decimal? Low,
    decimal? High,
    string? Reason);
