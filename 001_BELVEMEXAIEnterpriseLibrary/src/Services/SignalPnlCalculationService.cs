/*
 * Computes profit and loss for a leveraged position from its entry and current prices, deducts
 * fees on both sides, and picks card colors. Calculate returns a SignalPnlResult whose percentages
 * are relative to the margin used (entry notional divided by leverage). EstimateTradeCost gives a
 * separate round-trip fee estimate.
 */
namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// Signal P&L calculation service with fee deduction.
/// Handles taker/maker fees and trade-quality signal colors.
///
/// Fee structure:
/// - TAKER fee: 0.055% (market orders, most common)
/// - MAKER fee: 0.02% (limit orders, rare for strategy signals)
/// - Fee applied at: entry + exit = 2x the per-side rate
/// </summary>
public sealed class SignalPnlResult
{
    public decimal GrossPnl { get; init; }
    public decimal PnlPercent { get; init; }
    public decimal TradeCost { get; init; }
    public decimal NetPnl { get; init; }
    public decimal NetPnlPercent { get; init; }
    /// <summary>
    /// A net result of exactly zero counts as profit.
    /// </summary>
    public bool IsNetProfit => NetPnl >= 0;
    public bool IsGrossProfit => GrossPnl >= 0;
}

public static class SignalPnlCalculationService
{
    public const decimal DefaultTakerFeeRate = 0.00055m;
    public const decimal DefaultMakerFeeRate = 0.0002m;

    public static SignalPnlResult Calculate(
        decimal entryPrice,
        decimal currentPrice,
        decimal quantity,
        int leverage,
        bool isLong,
        decimal? entryFeeRate = null,
        decimal? exitFeeRate = null)
    {
        // Any non-positive input returns a result with every amount zero instead of throwing, and
        // IsNetProfit is then true.
        if (entryPrice <= 0 || currentPrice <= 0 || quantity <= 0 || leverage <= 0)
        {
            return new SignalPnlResult();
        }

        // Only a null rate falls back to the taker rate; an explicit zero means no fee, unlike
        // EstimateTradeCost.
        var effectiveEntryFee = entryFeeRate ?? DefaultTakerFeeRate;
        var effectiveExitFee = exitFeeRate ?? DefaultTakerFeeRate;

        decimal grossPnl;
        if (isLong)
        {
            grossPnl = (currentPrice - entryPrice) * quantity;
        }
        else
        {
            grossPnl = (entryPrice - currentPrice) * quantity;
        }

        var entryNotional = entryPrice * quantity;
        var exitNotional = currentPrice * quantity;

        var marginUsed = entryNotional / leverage;

        // The exit fee uses the current-price notional. Example: long quantity 2, entry 100,
        // current 110, leverage 10 gives gross 20, fees 0.11 + 0.121 = 0.231, net 19.769, margin
        // 20 and net percent 98.845.
        var entryFeeCost = entryNotional * effectiveEntryFee;
        var exitFeeCost = exitNotional * effectiveExitFee;
        var tradeCost = entryFeeCost + exitFeeCost;

        var netPnl = grossPnl - tradeCost;

        var pnlPercent = marginUsed > 0
            ? (grossPnl / marginUsed) * 100m
            : 0m;

        var netPnlPercent = marginUsed > 0
            ? (netPnl / marginUsed) * 100m
            : 0m;

        return new SignalPnlResult
        {
            GrossPnl = grossPnl,
            PnlPercent = pnlPercent,
            TradeCost = tradeCost,
            NetPnl = netPnl,
            NetPnlPercent = netPnlPercent
        };
    }

    public static decimal EstimateTradeCost(decimal entryPrice, decimal quantity, decimal feeRate = 0)
    {
        if (entryPrice <= 0 || quantity <= 0)
        {
            return 0;
        }

        // A zero or negative rate both fall back to the taker rate.
        if (feeRate <= 0)
        {
            feeRate = DefaultTakerFeeRate;
        }

        // Charges both sides at the entry price, so price movement does not change the estimate.
        return entryPrice * quantity * feeRate * 2;
    }

    public static string GetCardBackgroundColor(bool hasPosition, bool isNetProfit)
    {
        if (!hasPosition)
        {
            return "#FFFFFFFF";
        }

        return isNetProfit ? "#FFF1F8F1" : "#FFFFF1F1";
    }

    public static string GetCardBorderColor(bool hasPosition, bool isNetProfit)
    {
        if (!hasPosition)
        {
            return "#FFE0E0E0";
        }

        return isNetProfit ? "#FFC8E6C9" : "#FFFFCDD2";
    }
}
