/*
 * Confirms a structure shift on one candle. The candle must reach strictly beyond both the
 * previous candle's high and its low, then close above its open for Long or below it for Short;
 * any other direction is never confirmed.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public sealed class SweepEngulfMssPolicyV1 : IMssConfirmationPolicyV1
{
    public string PolicyId => "mss-confirmation";

    public string Version =>
        "same-candle-engulf-prev-range-directional-close/v2";

    public bool IsConfirmed(
        LiquidityScenarioDirectionV1 direction,
        ClosedCandleV1 previousCandle,
        ClosedCandleV1 candle)
    {
        // Equal extremes fail, so a high that only matches the previous high does not count as
        // reaching past it.
        if (candle.High <= previousCandle.High
            || candle.Low >= previousCandle.Low)
        {
            return false;
        }

        return direction == LiquidityScenarioDirectionV1.Long
            ? candle.Close > candle.Open
            : direction == LiquidityScenarioDirectionV1.Short
                && candle.Close < candle.Open;
    }
}
