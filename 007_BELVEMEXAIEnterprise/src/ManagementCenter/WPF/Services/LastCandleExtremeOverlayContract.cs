using System;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

/// <summary>
/// Output shape for a Last-Candle-Extreme panel line — a presentation contract only,
/// never part of any result identity.
/// </summary>
public sealed record LastCandleExtremeLevel
{
    /// <summary>
    /// Timeframe is a free string; nothing here checks it against KlineInterval.
    /// </summary>
    public required string Timeframe { get; init; }

    public required LastCandleExtremeSide Side { get; init; }

    public required decimal Price { get; init; }

    /// <summary>
    /// Held in UTC like all chart data; convert through DisplayTimeZoneService only when rendering.
    /// </summary>
    public required DateTimeOffset StartTimeUtc { get; init; }

    /// <summary>
    /// Display text only; it takes no part in the level's identity.
    /// </summary>
    public required string Label { get; init; }
}

/// <summary>
/// Visual style shape for <see cref="LastCandleExtremeLevel"/>: timeframe, color,
/// line width and dash pattern.
/// </summary>
public sealed record LastCandleExtremeStyleV1
{
    public required string Timeframe { get; init; }

    /// <summary>Color vocabulary value as a <c>string</c>, never a presentation brush
    /// object.</summary>
    public required string Color { get; init; }

    /// <summary>
    /// No range is enforced; zero or negative widths pass through to the renderer.
    /// </summary>
    public required int LineWidth { get; init; }

    /// <summary>Dash-pattern vocabulary value as a <c>string</c>.</summary>
    public required string DashPattern { get; init; }
}
