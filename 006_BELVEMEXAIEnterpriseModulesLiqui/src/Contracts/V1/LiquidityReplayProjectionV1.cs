/*
 * Immutable snapshot of a liquidity replay at one instant. CreateUnconfigured builds the
 * Unconfigured form, with no market fields, levels or timeline, after checking and normalizing its
 * inputs so that the same inputs give stably ordered output.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public sealed record LiquidityReplayProjectionV1
{
    public required string ContractVersion { get; init; }

    public required string ReplayId { get; init; }

    public required string AlgorithmVersion { get; init; }

    public string? Exchange { get; init; }

    public string? MarketType { get; init; }

    public string? Symbol { get; init; }

    public required IReadOnlyList<PolicyVersionV1> PolicyVersions { get; init; }

    public required DateTimeOffset AsOfUtc { get; init; }

    public required LiquidityModuleStatusV1 ModuleStatus { get; init; }

    public required IReadOnlyList<string> MissingPolicyIds { get; init; }

    public required IReadOnlyList<LiquidityLevelProjectionV1> Levels { get; init; }

    public required IReadOnlyList<LiquidityTimelineEventV1> Timeline { get; init; }

    /// <summary>
    /// Unlike the required lists, Pivots may be left out by an initializer and then is an empty
    /// list rather than null.
    /// </summary>
    public IReadOnlyList<LiquidityPivotMarkerV1> Pivots { get; init; } = [];

    public static LiquidityReplayProjectionV1 CreateUnconfigured(
        string replayId,
        string algorithmVersion,
        DateTimeOffset asOfUtc,
        IEnumerable<string> missingPolicyIds,
        IEnumerable<PolicyVersionV1>? policyVersions = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(replayId);
        ArgumentException.ThrowIfNullOrWhiteSpace(algorithmVersion);
        ArgumentNullException.ThrowIfNull(missingPolicyIds);

        // Blank IDs are dropped, duplicates are removed and the rest is sorted ordinally, so ["b",
        // " ", "a", "b"] becomes ["a", "b"].
        var normalizedMissingPolicyIds = missingPolicyIds
            .Where(static value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal)
            .ToArray();
        // This check runs after normalization, so input made only of blank strings is rejected
        // just like an empty sequence.
        if (normalizedMissingPolicyIds.Length == 0)
        {
            throw new ArgumentException("At least one missing policy ID is required.", nameof(missingPolicyIds));
        }

        return new LiquidityReplayProjectionV1
        {
            ContractVersion = "liquidity-replay-projection/v1",
            ReplayId = replayId,
            AlgorithmVersion = algorithmVersion,
            Exchange = null,
            MarketType = null,
            Symbol = null,
            PolicyVersions = (policyVersions ?? [])
                .OrderBy(static p => p.PolicyId, StringComparer.Ordinal)
                .ToArray(),
            AsOfUtc = asOfUtc.ToUniversalTime(),
            ModuleStatus = LiquidityModuleStatusV1.Unconfigured,
            MissingPolicyIds = normalizedMissingPolicyIds,
            Levels = [],
            Timeline = []
        };
    }
}
