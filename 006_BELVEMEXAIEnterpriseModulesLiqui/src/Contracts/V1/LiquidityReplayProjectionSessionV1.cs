/*
 * Groups replay projection frames under one session ID, with a session contract version kept apart
 * from each frame's own.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public sealed record LiquidityReplayProjectionSessionV1
{
    public required string SessionContractVersion { get; init; }

    public required string SessionId { get; init; }

    public required IReadOnlyList<LiquidityReplayProjectionV1> Frames { get; init; }
}
