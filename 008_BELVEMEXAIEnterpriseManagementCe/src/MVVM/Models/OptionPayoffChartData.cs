using BELVEMEX.AI.Enterprise.Library.Models.Options;
using System.Collections.Generic;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// داده‌های نمودار سود/زیان: منحنی انقضا، قیمت‌های اعمال، نقاط سربه‌سر و قیمت پایه،
/// به‌همراه منحنی‌های رویهم، پانویس و پاهای نمودار.
/// </summary>
public sealed record OptionPayoffChartData(
    IReadOnlyList<OptionPayoffPoint> Curve,
    IReadOnlyList<decimal> Strikes,
    IReadOnlyList<decimal> BreakEvens,
    decimal UnderlyingPrice,
    string? EmptyMessage)
{
    public IReadOnlyList<OptionCurveOverlay> Overlays { get; init; } = [];
    public string? Footnote { get; init; }
    public IReadOnlyList<OptionChartLeg> Legs { get; init; } = [];

    /// <summary>
    /// Empty has no message, so the view can tell "nothing yet" from an explained empty state built
    /// with WithMessage.
    /// </summary>
    public static OptionPayoffChartData Empty { get; } = new([], [], [], 0m, null);

    public static OptionPayoffChartData WithMessage(string message) => Empty with { EmptyMessage = message };

    /// <summary>
    /// A line needs at least two points; a single point or none means no curve is drawn even if
    /// strikes or break-evens exist.
    /// </summary>
    public bool HasCurve => Curve.Count >= 2;
}
