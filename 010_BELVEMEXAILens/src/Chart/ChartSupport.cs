using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Lens.Chart;

/// <summary>What the load from one symbol did, for the window to report.</summary>
/// <param name="IsCurrent">False when a newer load has taken over and this result is moot.</param>
internal sealed record ChartLoad(bool IsCurrent, string? Error, int Candles = 0);

/// <summary>
/// One poll's worth of news. <see cref="Latest"/> is null and the call a no-op when there was
/// nothing to draw, so the window can keep polling without checking for failure first.
/// </summary>
internal sealed record ChartTick(CandleDto? Latest, string? Error)
{
    /// <summary>
    /// A single shared instance, because it carries no data and the window only checks its null
    /// fields.
    /// </summary>
    public static ChartTick Nothing { get; } = new(null, null);
}
