/*
 * Treats a level as touched when it lies inside a candle's full low-to-high range with both ends
 * included, so a wick that just reaches the level counts.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public sealed class WickRangeTouchPolicyV1 : ILiquidityTouchPolicyV1
{
    public string PolicyId => "liquidity-touch";

    public string Version => "closed-candle-wick-range-first-touch/v1";

    public bool IsTouched(decimal levelPrice, ClosedCandleV1 candle) =>
        candle.Low <= levelPrice && levelPrice <= candle.High;
}
