/*
 * Holds the detector's per-symbol settings and the swing records it works with. The options name
 * the market, give its tick size and ZigZag strength, carry lists of supplied and pending swings,
 * and switch the MSS and gap stages on or off. Validate checks these values and throws on the
 * first bad one; it does not run when the record is built. An external swing names its pivot only
 * by timeframe, open time and type, while a confirmed swing adds an id, a price, the pivot
 * candle's key and a confirmation time.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

/// <summary>
/// Runtime options for the Liquidity & MSS & Gap detector.
/// </summary>
public sealed record LiquidityMssGapDetectorOptionsV1
{
    public required string Exchange { get; init; }

    public required string MarketType { get; init; }

    public required string Symbol { get; init; }

    public required decimal TickSize { get; init; }

    public int ZigZagStrength { get; init; } = 2;

    /// <summary>
    /// Defaults to an empty array, so an unset list reads as empty rather than null.
    /// </summary>
    public IReadOnlyList<ExternalSwingV1> Swings { get; init; } = Array.Empty<ExternalSwingV1>();

    public IReadOnlyList<ExternalSwingV1> PendingSwings { get; init; } = Array.Empty<ExternalSwingV1>();

    public bool RequireSwingCloseBreak { get; init; }

    public int MaxProjectionLevelsPerTimeframe { get; init; } = 12;

    public bool EnableMssStage { get; init; } = true;

    public bool EnableGapStage { get; init; } = true;

    public void Validate()
    {
        // The checks run in order, so a caller sees only the first failure.
        ArgumentException.ThrowIfNullOrWhiteSpace(Exchange);
        ArgumentException.ThrowIfNullOrWhiteSpace(MarketType);
        ArgumentException.ThrowIfNullOrWhiteSpace(Symbol);

        // Zero is rejected as well as negative values.
        if (TickSize <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(TickSize), "TickSize must be positive.");
        }

        if (ZigZagStrength < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(ZigZagStrength), "ZigZagStrength must be at least one.");
        }

        if (MaxProjectionLevelsPerTimeframe < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxProjectionLevelsPerTimeframe));
        }
    }
}

/// <summary>Liquidity swing supplied to the detector.</summary>
public sealed record ExternalSwingV1
{
    public required string Timeframe { get; init; }

    public required DateTimeOffset PivotOpenTimeUtc { get; init; }

    public required BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotTypeV1 PivotType { get; init; }
}

/// <summary>Confirmed swing.</summary>
public sealed record ConfirmedSwingV1
{
    public required Guid SwingId { get; init; }

    public required string Timeframe { get; init; }

    public required BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotTypeV1 PivotType { get; init; }

    public required DateTimeOffset PivotTimeUtc { get; init; }

    public required DateTimeOffset ConfirmedAtUtc { get; init; }

    public required decimal Price { get; init; }

    public required CandleKeyV1 PivotCandle { get; init; }
}
