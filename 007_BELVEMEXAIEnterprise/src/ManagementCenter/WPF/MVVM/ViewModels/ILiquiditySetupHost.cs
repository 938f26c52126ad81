/*
 * Declares what a chart window must expose so liquidity setup code can read its current market
 * data and settings and report back through log and status messages.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// LiquidityMssGap arayüzü / liquidity detection ayarları için grafik penceresi köprüsü.
/// </summary>
public interface ILiquiditySetupHost
{
    KlineInterval ChartInterval { get; }
    /// <summary>
    /// Nullable, like the fetcher, so callers must allow for a window that has no candles loaded
    /// yet.
    /// </summary>
    IReadOnlyList<CandleDto>? ChartCandles { get; }
    string Symbol { get; }
    IMarketDataFetcher? Fetcher { get; }
    IEnumerable<LiquidityLevelProjectionV1> LmgLevels { get; }
    /// <summary>
    /// Keyed by interval, each entry holding the order blocks found on that timeframe.
    /// </summary>
    IReadOnlyDictionary<KlineInterval, List<OrderBlockDto>> HigherTimeframeOrderBlocks { get; }
    SessionVisualSettings SessionSettings { get; }
    void Log(string message);
    /// <summary>
    /// Log takes diagnostic text and ShowStatus takes user-facing text, as two separate outputs.
    /// </summary>
    void ShowStatus(string message);
}
