/*
 * Confirms swings from a list of external swings rather than from price shape. The list is indexed
 * by timeframe and pivot open time, and TryConfirmLatest looks up only the candle that has exactly
 * strength candles after it. A hit becomes a swing priced at that candle's high or low, stamped
 * with the last candle's close time and given an id. It is returned together with the pivot's
 * index.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

public sealed record ZigZagConfirmationV1(ConfirmedSwingV1 Swing, int PivotIndex);

public sealed class ExternalSwingConfirmationPolicyV1
    : IZigZagConfirmationPolicyV1
{
    private readonly Dictionary<string, Contracts.V1.LiquidityPivotTypeV1> _swings;

    public ExternalSwingConfirmationPolicyV1(
        IReadOnlyList<ExternalSwingV1> swings)
    {
        ArgumentNullException.ThrowIfNull(swings);

        _swings = new Dictionary<string, Contracts.V1.LiquidityPivotTypeV1>(
            StringComparer.Ordinal);

        // A later record for the same candle overrides an earlier one.
        foreach (var item in swings)
            _swings[Key(item.Timeframe, item.PivotOpenTimeUtc)] = item.PivotType;
    }

    public string PolicyId => "zigzag-confirmation";

    public string Version => "external-market-structure/v3";

    public ZigZagConfirmationV1? TryConfirmLatest(
        IReadOnlyList<ClosedCandleV1> candles,
        int strength)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
            throw new ArgumentOutOfRangeException(nameof(strength));

        // With 10 candles and strength 3 the index is 6, leaving candles 7 to 9 after the pivot.
        // Fewer than strength + 1 candles give null.
        var pivotIndex = candles.Count - strength - 1;
        if (pivotIndex < 0)
            return null;

        var pivot = candles[pivotIndex];
        if (!_swings.TryGetValue(
            Key(pivot.Key.Timeframe, pivot.Key.OpenTimeUtc),
            out var type))
        {
            return null;
        }

        // Any type other than High takes the pivot's low.
        var price = type == Contracts.V1.LiquidityPivotTypeV1.High
            ? pivot.High
            : pivot.Low;

        // The id inputs are the pivot's market key, its round-trip open time, its type, the
        // strength in invariant culture and a fixed tag, so a different strength for the same
        // pivot gives different inputs.
        var id = DeterministicIdentityV1.CreateGuid(
            "swing",
            pivot.Key.Exchange,
            pivot.Key.MarketType,
            pivot.Key.Symbol,
            pivot.Key.Timeframe,
            pivot.Key.OpenTimeUtc.ToString("O"),
            type.ToString(),
            strength.ToString(
                System.Globalization.CultureInfo.InvariantCulture),
            "liquidity-mss-gap/v3.0.0");

        var swing = new ConfirmedSwingV1
        {
            SwingId = id,
            Timeframe = pivot.Key.Timeframe,
            PivotType = type,
            PivotTimeUtc = pivot.Key.OpenTimeUtc,
            ConfirmedAtUtc = candles[^1].CloseTimeUtc,
            Price = price,
            PivotCandle = pivot.Key
        };

        return new ZigZagConfirmationV1(swing, pivotIndex);
    }

    /// <summary>
    /// Keys use the UTC tick count, so the same instant given with different offsets still matches.
    /// </summary>
    private static string Key(
        string timeframe,
        DateTimeOffset openTimeUtc) =>
        timeframe
        + "|"
        + openTimeUtc.UtcDateTime.Ticks.ToString(
            System.Globalization.CultureInfo.InvariantCulture);
}
