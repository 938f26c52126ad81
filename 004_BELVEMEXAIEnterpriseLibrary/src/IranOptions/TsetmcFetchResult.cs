namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// One answer from TSETMC's market watch, or the reason there is none.
///
/// Kept as a value rather than throwing the reason at the caller, so "the route
/// failed" stays distinguishable from "the body was bad".
/// </summary>
public sealed record TsetmcFetchResult
{
    /// <summary>The watch path's raw answer; <c>null</c> exactly when the fetch failed.</summary>
    public string? Text { get; init; }

    /// <summary>When the answer (or the failure) was received.</summary>
    public required DateTime ReceivedAtUtc { get; init; }

    /// <summary>
    /// Which route produced this result, so a failover shows the route it landed on
    /// rather than the one it tried first.
    /// </summary>
    public required string Route { get; init; }

    /// <summary>Why the answer is absent, for the diagnostics that disambiguate it.</summary>
    public TsetmcFetchFailure? Failure { get; init; }

    /// <summary>The HTTP status behind the result; <c>null</c> when none was received.</summary>
    public int? StatusCode { get; init; }

    /// <summary>True exactly when there is an answer to parse.</summary>
    public bool IsSuccess => Text is not null && Failure is null;
}
