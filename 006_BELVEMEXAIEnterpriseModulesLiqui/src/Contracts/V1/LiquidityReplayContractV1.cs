/*
 * Version identifiers for the replay contracts and the record for one timeline event.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public static class LiquidityReplayContractV1
{
    /// <summary>
    /// Plain strings, so consumers compare them by exact text.
    /// </summary>
    public const string ContractVersion = "liquidity-replay-projection/v1";
    public const string SessionContractVersion = "liquidity-replay-session/v1";
}

/// <summary>
/// All members except ScenarioId are required and must be set when the record is created. Every
/// event carries the PolicyId and PolicyVersion of the policy that produced it.
/// </summary>
public sealed record LiquidityTimelineEventV1
{
    public required long Sequence { get; init; }
    public required string EventId { get; init; }
    public required string LevelId { get; init; }
    public string? ScenarioId { get; init; }
    public required string EventType { get; init; }
    public required DateTimeOffset OccurredAtUtc { get; init; }
    public required string Label { get; init; }
    public required string EvidenceSummary { get; init; }
    public required string PolicyId { get; init; }
    public required string PolicyVersion { get; init; }
}
