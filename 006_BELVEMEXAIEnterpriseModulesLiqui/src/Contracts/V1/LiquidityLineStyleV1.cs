using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

/// <summary>
/// Zeichnungsstil-Vertrag für eine bestätigte Liquidity-Linie.
/// </summary>
public sealed record LiquidityLineStyleV1
{
    /// <summary>Zeichen-Farbcode (RGB-Zeichenfolge).</summary>
    public required string LineColor { get; init; }

    /// <summary>Linienbreite in Pixel.</summary>
    public required int LineWidth { get; init; }

    /// <summary>Timeframe-Wert der Quelle, z. B. <c>"M15"</c>.</summary>
    public required string SourceTimeframeLabel { get; init; }

    /// <summary>Linienlabel für die Chart-Darstellung.</summary>
    public required string LineLabel { get; init; }

    /// <summary>Optionaler Linienstil-Token.</summary>
    public string? LinePattern { get; init; }

    /// <summary>Optionaler Strichmuster-Token.</summary>
    public string? DashPattern { get; init; }

    /// <summary>Optionaler Kurzbadge-Text für die Chart-Darstellung.</summary>
    public string? BadgeText { get; init; }
}
