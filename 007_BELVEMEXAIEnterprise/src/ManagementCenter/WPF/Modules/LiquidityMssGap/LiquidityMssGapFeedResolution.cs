/*
 * Holds the result of looking up a feed endpoint. The result is either available with a URI or
 * unavailable with a reason text.
 */
namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;

internal sealed record LiquidityMssGapFeedResolution
{
    public LiquidityMssGapFeedResolution(bool IsAvailable, Uri? Endpoint, string Reason)
    {
        this.IsAvailable = IsAvailable;
        this.Endpoint = Endpoint;
        this.Reason = Reason;
    }

    public bool IsAvailable { get; init; }

    public Uri? Endpoint { get; init; }

    public string Reason { get; init; }

    /// <summary>
    /// Available throws ArgumentNullException for a null endpoint. Unavailable stores an empty
    /// string in place of a null reason. Through these factories, Reason is never null.
    /// </summary>
    public static LiquidityMssGapFeedResolution Available(Uri endpoint) =>
        new(true, endpoint ?? throw new ArgumentNullException(nameof(endpoint)), string.Empty);

    public static LiquidityMssGapFeedResolution Unavailable(string reason) =>
        new(false, null, reason ?? string.Empty);

    public void Deconstruct(out bool IsAvailable, out Uri? Endpoint, out string Reason)
    {
        IsAvailable = this.IsAvailable;
        Endpoint = this.Endpoint;
        Reason = this.Reason;
    }
}
