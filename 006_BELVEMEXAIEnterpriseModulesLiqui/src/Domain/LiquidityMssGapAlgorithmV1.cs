/*
 * Holds the detection algorithm's version string as one constant.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

public static class LiquidityMssGapAlgorithmV1
{
    public const string Version = "liquidity-mss-gap/v3.0.0";
}
