using System;
using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

/// <summary>
/// Minimale Zeitachsen-Strecke einer bestätigten Liquidity-Linie:
/// vom 1. bestätigten OB-Pivot bis zur 2. bestätigten OB-Kerze.
/// </summary>
public sealed record SegmentLiquidityGeometryV1 : LiquidityGeometryV1
{
    /// <summary>Zeitpunkt des 1. bestätigten OB-Pivot (ONE).</summary>
    public required DateTimeOffset T1Utc { get; init; }

    /// <summary>Kursniveau des 1. bestätigten OB-Pivot (ONE).</summary>
    public required decimal P1 { get; init; }

    /// <summary>Zeitpunkt der 2. bestätigten OB-Kerze (TWO-Bestätigung).</summary>
    public required DateTimeOffset T2Utc { get; init; }

    /// <summary>Kursniveau der 2. bestätigten OB-Kerze (TWO).</summary>
    public required decimal P2 { get; init; }

    /// <summary>Chart-Verlängerung nach links (Vergangenheit) bzw. rechts (Zukunft).</summary>
    public required LiquidityExtensionModeV1 ExtensionMode { get; init; }
}
