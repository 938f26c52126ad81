/*
 * Maps a source timeframe one step down to its gap timeframe: 4H to 1H, 1D to 4H and 1W to 1D,
 * while any other string, 1H included, gives null.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public sealed class ApprovedTimeframeMappingPolicyV1 : ITimeframeMappingPolicyV1
{
    public string PolicyId => "timeframe-mapping";

    public string Version => "one-step-down-4H1H-1D4H-1W1D/v2";

    public string? GetGapTimeframe(string sourceTimeframe) =>
        sourceTimeframe switch
        {
            "4H" => "1H",
            "1D" => "4H",
            "1W" => "1D",
            _ => null
        };
}
