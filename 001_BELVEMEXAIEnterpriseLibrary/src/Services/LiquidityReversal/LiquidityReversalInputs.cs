using System.Collections.Generic;

using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

/// <summary>
/// Inputs to the rule engine. The entry-timeframe set must be ordered oldest -> newest. The optional
/// <see cref="LowerTimeframeCandles"/> stream carries candles of a lower timeframe than the entry timeframe.
/// </summary>
public sealed record LiquidityReversalInputs
{
    /// <summary>Entry-timeframe candle history (oldest first).</summary>
    public required IReadOnlyList<CandleDto> Candles { get; init; }

    /// <summary>Optional lower-timeframe candle stream (oldest first).</summary>
    public IReadOnlyList<CandleDto>? LowerTimeframeCandles { get; init; }

    /// <summary>Optional caller-supplied external liquidity levels.</summary>
    public IReadOnlyList<LiquidityLevel> ExternalLevels { get; init; } = System.Array.Empty<LiquidityLevel>();
}
