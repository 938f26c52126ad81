using System;
using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

/// <summary>
/// Ursprungszone einer Liquidity-Linie: rechteckiges Zonenfeld mit zeitlicher
/// Breite (<c>StartTimeUtc</c>..<c>EndTimeUtc</c>), vertikal auf
/// <c>TopPrice</c>/<c>BottomPrice</c> gefasst.
/// </summary>
public sealed record LiquidityOriginBoxV1
{
    /// <summary>Füllfarbe (RGB-Zeichenfolge).</summary>
    public required string FillColor { get; init; }

    /// <summary>Start-Zeitpunkt der Breite.</summary>
    public required DateTimeOffset StartTimeUtc { get; init; }

    /// <summary>End-Zeitpunkt der Breite.</summary>
    public required DateTimeOffset EndTimeUtc { get; init; }

    /// <summary>Obere Kursgrenze.</summary>
    public required decimal TopPrice { get; init; }

    /// <summary>Untere Kursgrenze.</summary>
    public required decimal BottomPrice { get; init; }

    /// <summary>Optionales Label passend zur Linie.</summary>
    public string? Label { get; init; }
}
