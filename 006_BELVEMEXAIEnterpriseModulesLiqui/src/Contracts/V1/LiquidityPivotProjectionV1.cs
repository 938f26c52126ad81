/*
 * Immutable, versioned records that describe one liquidity level for display. They carry market
 * keys, optional scenario links, lifecycle timestamps, the two origin candles and drawing data.
 * Geometry is written polymorphically by System.Text.Json, with a "kind" property choosing the
 * concrete shape.
 */
using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

public sealed record LiquidityLevelProjectionV1
{
    public required string LevelId { get; init; }

    public string? ScenarioId { get; init; }

    public LiquidityScenarioDirectionV1? Direction { get; init; }

    public LiquidityScenarioStateV1? ScenarioState { get; init; }

    public required string Exchange { get; init; }

    public required string MarketType { get; init; }

    public required string Symbol { get; init; }

    public required string SourceTimeframe { get; init; }

    public string? GapTimeframe { get; init; }

    public required LiquidityPivotTypeV1 PivotType { get; init; }

    public required LiquidityLevelStatusV1 Status { get; init; }

    public required DateTimeOffset PivotTimeUtc { get; init; }

    public required DateTimeOffset ConfirmedAtUtc { get; init; }

    public DateTimeOffset? MitigatedAtUtc { get; init; }

    public DateTimeOffset? MssConfirmedAtUtc { get; init; }

    public DateTimeOffset? GapDetectedAtUtc { get; init; }

    public required OriginCandleV1 FirstOriginCandle { get; init; }

    public required OriginCandleV1 SecondOriginCandle { get; init; }

    /// <summary>
    /// Derived from the origin candles rather than stored, so the two can never disagree. The
    /// getters are public, so they are still serialized; with no setter, they are skipped when
    /// reading.
    /// </summary>
    public decimal FirstClose => FirstOriginCandle.Close;

    public decimal SecondClose => SecondOriginCandle.Close;

    public required LiquidityGeometryV1 Geometry { get; init; }

    public required LiquidityLineStyleV1 Style { get; init; }

    public required LiquidityOriginBoxV1 OriginBox { get; init; }

    public required LiquidityTooltipV1 Tooltip { get; init; }

    /// <summary>
    /// The required modifier only forces assignment, so an empty list is still valid.
    /// </summary>
    public required IReadOnlyList<string> MissingDecisions { get; init; }
}

/// <summary>
/// Record value equality makes two keys with the same market, timeframe and open time compare
/// equal.
/// </summary>
public sealed record CandleKeyV1
{
    public required string Exchange { get; init; }

    public required string MarketType { get; init; }

    public required string Symbol { get; init; }

    public required string Timeframe { get; init; }

    public required DateTimeOffset OpenTimeUtc { get; init; }
}

public sealed record OriginCandleV1
{
    public required CandleKeyV1 Key { get; init; }

    public required decimal Close { get; init; }

    public required OriginCandleColorV1 Color { get; init; }
}

/// <summary>
/// Any new geometry shape needs its own JsonDerivedType entry and a distinct discriminator here.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(HorizontalLiquidityGeometryV1), "horizontal")]
[JsonDerivedType(typeof(SegmentLiquidityGeometryV1), "segment")]
public abstract record LiquidityGeometryV1;

public sealed record HorizontalLiquidityGeometryV1 : LiquidityGeometryV1
{
    /// <summary>
    /// A single price, with no time span.
    /// </summary>
    public required decimal Price { get; init; }
}
