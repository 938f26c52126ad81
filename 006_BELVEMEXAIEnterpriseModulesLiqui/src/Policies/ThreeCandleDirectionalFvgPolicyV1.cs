/*
 * Detects a directional price gap across three candles. For Long the gap runs from the first
 * candle's high to the third candle's low, and for Short from the third candle's high to the first
 * candle's low. The middle candle is only carried into the evidence, and a gap is reported only
 * when it is at least one minimum tick wide.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public sealed class ThreeCandleDirectionalFvgPolicyV1 : IGapDetectionPolicyV1
{
    public string PolicyId => "gap-detection";

    public string Version => "directional-three-candle-min-one-tick/v1";

    public GapEvidenceV1? Detect(
        LiquidityScenarioDirectionV1 direction,
        ClosedCandleV1 first,
        ClosedCandleV1 middle,
        ClosedCandleV1 third,
        decimal minimumTick)
    {
        // With a zero tick, touching edges would count as a gap; with a negative one, overlapping
        // ranges would.
        if (minimumTick <= 0m)
            throw new ArgumentOutOfRangeException(nameof(minimumTick));

        decimal lower;
        decimal upper;

        switch (direction)
        {
            case LiquidityScenarioDirectionV1.Long:
                lower = first.High;
                upper = third.Low;
                break;
            case LiquidityScenarioDirectionV1.Short:
                lower = third.High;
                upper = first.Low;
                break;
            default:
                return null;
        }

        // With a tick of 0.5, a Long first high of 100 and third low of 100.5 give width 0.5,
        // reported as 100 to 100.5. A third low of 100.4 gives null, and so does any overlap.
        return upper - lower >= minimumTick
            ? new GapEvidenceV1
            {
                FirstCandle = first,
                MiddleCandle = middle,
                ThirdCandle = third,
                LowerPrice = lower,
                UpperPrice = upper
            }
            : null;
    }
}
