/*
 * Immutable record pairing a required confirmation candle with the candle it engulfed, plus swing
 * details that are not required and stay null unless set at initialization.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using System;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

public sealed record MssEvidenceV1
{
    public required ClosedCandleV1 ConfirmationCandle { get; init; }
    public required ClosedCandleV1 EngulfedCandle { get; init; }
    public Guid? SwingId { get; init; }
    public LiquidityPivotTypeV1? BrokenSwingType { get; init; }
    public decimal? BrokenSwingPrice { get; init; }
    public DateTimeOffset? SwingConfirmedAtUtc { get; init; }
}
