/*
 * Declares the pluggable policy interfaces, one for each detection step: choosing origin candles,
 * mapping timeframes, computing level prices, confirming zigzag pivots, touches, MSS and gaps. All
 * extend IVersionedLiquidityPolicyV1, so each implementation reports a PolicyId and a Version that
 * can be stored with its results. A nullable return marks "nothing found" rather than an error.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public interface IVersionedLiquidityPolicyV1
{
    string PolicyId { get; }
    string Version { get; }
}

public interface IOriginCandlePairPolicyV1 : IVersionedLiquidityPolicyV1
{
    OriginPairV1 Select(IReadOnlyList<ClosedCandleV1> candles, int pivotIndex, LiquidityPivotTypeV1 pivotType);
}

public interface ITimeframeMappingPolicyV1 : IVersionedLiquidityPolicyV1
{
    /// <summary>
    /// Returns null when the source timeframe has no mapped gap timeframe.
    /// </summary>
    string? GetGapTimeframe(string sourceTimeframe);
}

public interface ILiquidityGeometryPolicyV1 : IVersionedLiquidityPolicyV1
{
    decimal Calculate(LiquidityPivotTypeV1 pivotType, ClosedCandleV1 first, ClosedCandleV1 second);
}

public interface IZigZagConfirmationPolicyV1 : IVersionedLiquidityPolicyV1
{
    /// <summary>
    /// Returns null when no pivot is confirmed for the given strength.
    /// </summary>
    ZigZagConfirmationV1? TryConfirmLatest(IReadOnlyList<ClosedCandleV1> candles, int strength);
}

public interface ILiquidityTouchPolicyV1 : IVersionedLiquidityPolicyV1
{
    bool IsTouched(decimal levelPrice, ClosedCandleV1 candle);
}

public interface IMssConfirmationPolicyV1 : IVersionedLiquidityPolicyV1
{
    /// <summary>
    /// Takes the previous candle as well, so a decision can compare two consecutive candles.
    /// </summary>
    bool IsConfirmed(LiquidityScenarioDirectionV1 direction, ClosedCandleV1 previousCandle, ClosedCandleV1 candle);
}

public interface IGapDetectionPolicyV1 : IVersionedLiquidityPolicyV1
{
    /// <summary>
    /// Looks at a three-candle window, and minimumTick gives the price granularity. Returns null
    /// when no gap is found.
    /// </summary>
    GapEvidenceV1? Detect(LiquidityScenarioDirectionV1 direction, ClosedCandleV1 first, ClosedCandleV1 middle, ClosedCandleV1 third, decimal minimumTick);
}
