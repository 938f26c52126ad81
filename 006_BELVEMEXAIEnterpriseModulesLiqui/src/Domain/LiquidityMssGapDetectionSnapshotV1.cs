/*
 * Immutable records that hold detection state for one exchange, market type and symbol as of a UTC
 * instant. The state covers policy versions, detected levels, the event timeline and confirmed and
 * pending swings.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public sealed record LiquidityMssGapDetectionSnapshotV1
{
    public required string AlgorithmVersion { get; init; }
    public required string Exchange { get; init; }
    public required string MarketType { get; init; }
    public required string Symbol { get; init; }
    public required DateTimeOffset AsOfUtc { get; init; }
    public required IReadOnlyList<PolicyVersionV1> PolicyVersions { get; init; }

    public required IReadOnlyList<LiquidityLevelDetectionV1> Levels { get; init; }

    public required IReadOnlyList<LiquidityDetectionEventV1> Timeline { get; init; }

    /// <summary>
    /// Swings and PendingSwings default to empty arrays, so a snapshot built without them still has
    /// non-null lists.
    /// </summary>
    public IReadOnlyList<ConfirmedSwingV1> Swings { get; init; } =
        Array.Empty<ConfirmedSwingV1>();

    public IReadOnlyList<PendingSwingV1> PendingSwings { get; init; } =
        Array.Empty<PendingSwingV1>();
}

/// <summary>
/// A swing pivot keyed by timeframe, with its type, UTC time and price, kept apart from the
/// confirmed Swings.
/// </summary>
public sealed record PendingSwingV1
{
    public required string Timeframe { get; init; }
    public required LiquidityPivotTypeV1 PivotType { get; init; }
    public required DateTimeOffset PivotTimeUtc { get; init; }
    public required decimal Price { get; init; }
}
