/*
 * Finds the two adjacent candles around a pivot that form its origin: for a High pivot a green
 * candle followed by a red one, and for a Low pivot a red candle followed by a green one. Select
 * first tries the pair that ends at the pivot and then the pair that starts at it. A match is
 * returned with both candles and their origin records, which hold each candle's key, close and
 * color; otherwise the result is null.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public sealed record OriginPairV1
{
    public required ClosedCandleV1 First { get; init; }
    public required ClosedCandleV1 Second { get; init; }
    public required OriginCandleV1 FirstOrigin { get; init; }
    public required OriginCandleV1 SecondOrigin { get; init; }
}

public sealed class ConsecutiveOriginCandlePairPolicyV1 : IOriginCandlePairPolicyV1
{
    public string PolicyId => "origin-candle-pair";

    public string Version => "high-green-red_low-red-green-either-side/v2";

    public OriginPairV1? Select(
        IReadOnlyList<ClosedCandleV1> candles,
        int pivotIndex,
        LiquidityPivotTypeV1 pivotType)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (pivotIndex < 0 || pivotIndex >= candles.Count)
            return null;

        // When both pairs match, the one before the pivot wins. At index 0 the first try fails
        // TryPair's bounds check, and at the last index the second try fails it.
        return TryPair(candles, pivotIndex - 1, pivotIndex, pivotType)
            ?? TryPair(candles, pivotIndex, pivotIndex + 1, pivotType);
    }

    private static OriginPairV1? TryPair(
        IReadOnlyList<ClosedCandleV1> candles,
        int firstIndex,
        int secondIndex,
        LiquidityPivotTypeV1 pivotType)
    {
        // Only the outer indexes need this check, because Select has already put pivotIndex, the
        // inner one, in range.
        if (firstIndex < 0 || secondIndex >= candles.Count) return null;
        var first = candles[firstIndex];
        var second = candles[secondIndex];
        var firstColor = Color(first);
        var secondColor = Color(second);

        // A pivot type other than High or Low never matches, and neither does a pair with a doji
        // on either side.
        var matches = pivotType == LiquidityPivotTypeV1.High
            ? firstColor == OriginCandleColorV1.Green
                && secondColor == OriginCandleColorV1.Red
            : pivotType == LiquidityPivotTypeV1.Low
                && firstColor == OriginCandleColorV1.Red
                && secondColor == OriginCandleColorV1.Green;

        return matches
            ? new OriginPairV1
            {
                First = first,
                Second = second,
                FirstOrigin = ToOrigin(first, firstColor),
                SecondOrigin = ToOrigin(second, secondColor)
            }
            : null;
    }

    /// <summary>
    /// A close above the open is green and a close below it is red. An equal close is doji, so a
    /// flat candle can never be part of a pair.
    /// </summary>
    private static OriginCandleColorV1 Color(ClosedCandleV1 candle) =>
        candle.Close.CompareTo(candle.Open) > 0
            ? OriginCandleColorV1.Green
            : candle.Close < candle.Open
                ? OriginCandleColorV1.Red
                : OriginCandleColorV1.Doji;

    private static OriginCandleV1 ToOrigin(
        ClosedCandleV1 candle,
        OriginCandleColorV1 color) =>
        new()
        {
            Key = candle.Key,
            Close = candle.Close,
            Color = color
        };
}
