/*
 * Immutable record of three closed candles and the lower and upper prices that bound a gap between
 * them.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

public sealed record GapEvidenceV1
{
    public required ClosedCandleV1 FirstCandle { get; init; }
    public required ClosedCandleV1 MiddleCandle { get; init; }
    public required ClosedCandleV1 ThirdCandle { get; init; }
    
    public required decimal LowerPrice { get; init; }
    public required decimal UpperPrice { get; init; }
    
    /// <summary>
    /// Computed on each read rather than stored: UpperPrice 101.5 and LowerPrice 100.0 give 1.5.
    /// </summary>
    public decimal Size => UpperPrice - LowerPrice;
}
