/*
 * Immutable pairing of a policy ID with its version string.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public sealed record PolicyVersionV1
{
    public required string PolicyId { get; init; }

    public required string Version { get; init; }
}
