/*
 * Bundles one processing outcome: whether the input was a duplicate, the events it newly produced,
 * and the resulting snapshot.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public sealed record LiquidityMssGapProcessingResultV1
{
    public required bool WasDuplicate { get; init; }
    public required IReadOnlyList<LiquidityDetectionEventV1> NewEvents { get; init; }
    public required LiquidityMssGapDetectionSnapshotV1 Snapshot { get; init; }
}
