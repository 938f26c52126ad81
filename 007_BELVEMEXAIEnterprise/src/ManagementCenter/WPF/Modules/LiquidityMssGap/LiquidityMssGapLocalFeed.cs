/*
 * Declares the contracts for a closed-candle feed in the liquidity module. A resolver maps a feed
 * context to a resolution. A feed is started with a set of timeframes, given new sets while
 * running, stopped, and disposed. It raises an event for each closed candle and each state change,
 * tagged with the context it belongs to.
 */
#pragma warning disable CS0067
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using Serilog;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Configuration;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;

internal interface ILiquidityMssGapFeedEndpointResolver
{
    LiquidityMssGapFeedResolution Resolve(LiquidityMssGapFeedContext context);
}

internal interface ILiquidityMssGapFeed : IAsyncDisposable
{
    event Action<LiquidityMssGapFeedContext, ClosedCandleV1>? ClosedCandleReceived;
    /// <summary>
    /// The optional string carries detail that can go with a state, and may be null.
    /// </summary>
    event Action<LiquidityMssGapFeedContext, LiquidityMssGapFeedState, string?>? StateChanged;
    Task StartAsync(LiquidityMssGapFeedContext context, IReadOnlySet<string> enabledTimeframes, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the same context as StartAsync and a new set of enabled timeframe strings.
    /// </summary>
    Task UpdateTimeframesAsync(LiquidityMssGapFeedContext context, IReadOnlySet<string> enabledTimeframes, CancellationToken cancellationToken);
    Task StopAsync();
}

/// <summary>
/// States have fixed numbers, from 0 for Connecting to 5 for Unavailable.
/// </summary>
internal enum LiquidityMssGapFeedState
{
    Connecting = 0,
    Connected = 1,
    Reconnecting = 2,
    Stopped = 3,
    Faulted = 4,
    Unavailable = 5
}
