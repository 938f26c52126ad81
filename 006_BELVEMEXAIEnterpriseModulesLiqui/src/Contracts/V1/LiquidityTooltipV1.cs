using System;
using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

/// <summary>
/// Tooltip-/Detail-Vertrag für die Liquidity-Linie.
/// </summary>
public sealed record LiquidityTooltipV1
{
    /// <summary>Titel/Kopfzeile.</summary>
    public required string Title { get; init; }

    /// <summary>Quell-Timeframe, z. B. <c>M15</c>.</summary>
    public required string SourceTimeframeText { get; init; }

    /// <summary>Pivot-Zeitpunkt des 1. bestätigten OB-Pivot.</summary>
    public required string PivotTimeText { get; init; }

    /// <summary>Zeitpunkt der 2. Bestätigung (Textform).</summary>
    public required string ConfirmationTimeText { get; init; }

    /// <summary>Erster Schlusspreis (ONE-Pivot, als Text).</summary>
    public required string FirstCloseText { get; init; }

    /// <summary>Zweiter Schlusspreis (TWO-OB-Kerze, als Text).</summary>
    public required string SecondCloseText { get; init; }

    /// <summary>Status (Text).</summary>
    public required string StateText { get; init; }

    /// <summary>Algorithmus-Version (Text).</summary>
    public required string AlgorithmVersionText { get; init; }

    /// <summary>Optionale Mitigations-Zeit (Textform).</summary>
    public string? MitigationTimeText { get; init; }

    /// <summary>Optionale MSS-Bestätigungsangabe (Textform).</summary>
    public string? MssConfirmationText { get; init; }

    /// <summary>Optionale Gap-Erkennungs-Zeit (Textform).</summary>
    public string? GapDetectionText { get; init; }

    /// <summary>Optionaler freier Erläuterungstext.</summary>
    public string? NarrativeFa { get; init; }
}
