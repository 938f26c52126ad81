namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

/// <summary>
/// Immutable append-only audit event candidate emitted by an LiquidityMssGap runtime action.
/// </summary>
public sealed record LiquidityDetectionEventV1
{
    /// <summary>
    /// Sequence orders events in the append-only stream; EventId alone gives no ordering.
    /// </summary>
    public required long Sequence { get; init; }
    public required Guid EventId { get; init; }
    public required Guid LevelId { get; init; }
    public Guid? ScenarioId { get; init; }
    public required string EventType { get; init; }
    public required DateTimeOffset OccurredAtUtc { get; init; }
    public required string EvidenceSummary { get; init; }
    /// <summary>
    /// PolicyId and PolicyVersion are both required, so every event records which policy produced
    /// it.
    /// </summary>
    public required string PolicyId { get; init; }
    public required string PolicyVersion { get; init; }
}
