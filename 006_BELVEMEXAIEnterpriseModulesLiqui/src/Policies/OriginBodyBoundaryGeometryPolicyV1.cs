/*
 * Computes a liquidity level from the origin candles' bodies by comparing the first candle's close
 * with the second candle's open.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public sealed class OriginBodyBoundaryGeometryPolicyV1 : ILiquidityGeometryPolicyV1
{
    public string PolicyId => "liquidity-geometry";

    public string Version => "origin-body-boundary-horizontal/v2";

    /// <summary>
    /// For closes 101 and opens 102.5 a High pivot gets 102.5, and any other pivot type takes the
    /// Min branch and gets 101.
    /// </summary>
    public decimal Calculate(
        LiquidityPivotTypeV1 pivotType,
        ClosedCandleV1 first,
        ClosedCandleV1 second) =>
        pivotType == LiquidityPivotTypeV1.High
            ? Math.Max(first.Close, second.Open)
            : Math.Min(first.Close, second.Open);
}
