/*
 * Carries one detected liquidity level as an immutable record: its pivot, an origin box built
 * around two origin candles, its status, and optional mitigation, market-structure and gap
 * evidence, with value equality and non-destructive copies via with-expressions.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

/// <summary>
/// Immutable projection of one LiquidityMssGap audit level.
/// </summary>
public sealed record LiquidityLevelDetectionV1
{
    public required Guid LevelId { get; init; }
    public Guid? ScenarioId { get; init; }
    public required string SourceTimeframe { get; init; }
    public string? GapTimeframe { get; init; }
    public required LiquidityPivotTypeV1 PivotType { get; init; }
    public required LiquidityLevelStatusV1 Status { get; init; }
    public required LiquidityScenarioDirectionV1 Direction { get; init; }
    public LiquidityScenarioStateV1? ScenarioState { get; init; }
    /// <summary>
    /// Not marked required, so an object initializer that omits it leaves it false.
    /// </summary>
    public bool PivotConfirmed { get; init; }
    public required DateTimeOffset PivotTimeUtc { get; init; }
    public required DateTimeOffset ConfirmedAtUtc { get; init; }
    /// <summary>
    /// These timestamps are optional, unlike the required pivot and confirmation times, so a caller
    /// may leave them null.
    /// </summary>
    public DateTimeOffset? MitigatedAtUtc { get; init; }
    public DateTimeOffset? MssConfirmedAtUtc { get; init; }
    public DateTimeOffset? GapDetectedAtUtc { get; init; }
    public required OriginCandleV1 FirstOriginCandle { get; init; }
    public required OriginCandleV1 SecondOriginCandle { get; init; }
    public required decimal LevelPrice { get; init; }
    /// <summary>
    /// The origin box is stored as a time span plus top and bottom prices, separate from the two
    /// origin candles above.
    /// </summary>
    public required DateTimeOffset OriginBoxStartTimeUtc { get; init; }
    public required DateTimeOffset OriginBoxEndTimeUtc { get; init; }
    public required decimal OriginBoxTopPrice { get; init; }
    public required decimal OriginBoxBottomPrice { get; init; }
    public ClosedCandleV1? MitigatingCandle { get; init; }
    public MssEvidenceV1? MssEvidence { get; init; }
    public GapEvidenceV1? GapEvidence { get; init; }
    public PremiumDiscountMetadataV1? PremiumDiscountMetadata { get; init; }
}
