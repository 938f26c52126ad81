using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

/// <summary>
/// Closed OHLCV candle used by the Liquidity & MSS & Gap detector.
/// </summary>
public sealed record ClosedCandleV1
{
    /// <summary>
    /// Record equality compares every member, so two candles sharing a Key but differing in prices
    /// or volume are not equal.
    /// </summary>
    public required CandleKeyV1 Key { get; init; }

    public required DateTimeOffset CloseTimeUtc { get; init; }

    public required decimal Open { get; init; }

    public required decimal High { get; init; }

    public required decimal Low { get; init; }

    public required decimal Close { get; init; }

    public required decimal Volume { get; init; }
}
