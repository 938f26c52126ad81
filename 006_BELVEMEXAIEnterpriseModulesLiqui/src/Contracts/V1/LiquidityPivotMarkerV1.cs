/*
 * Immutable record for one pivot point on a timeframe; IsPending is optional and is false when an
 * initializer leaves it out.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public sealed record LiquidityPivotMarkerV1
{
    public required string Timeframe { get; init; }

    public required LiquidityPivotTypeV1 PivotType { get; init; }

    public required DateTimeOffset PivotTimeUtc { get; init; }

    public required decimal Price { get; init; }

    public required bool ProducedLevel { get; init; }

    public bool IsPending { get; init; }
}
