/*
 * Scans many symbols concurrently for a liquidity-reversal setup. ScanAsync removes duplicate
 * symbols, caps parallel work with a semaphore and calls ScanOneAsync for each one. ScanOneAsync
 * fetches recent candles, drops a last candle that the injected clock says is still open, runs
 * LiquidityReversalSetupEngine.Evaluate and maps the outcome into a scan result. A failing symbol
 * yields an error result instead of failing the batch, but cancellation still propagates.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

/// <summary>اسکنر گروهی — کش‌های تحلیل لازم نیست.</summary>
public sealed class LiquidityReversalScanner
{
    private readonly IMarketDataFetcher _fetcher;
    private readonly IAppLogger? _logger;
    /// <summary>
    /// Supplies "now" for the closed-candle check, so tests can pin the time.
    /// </summary>
    private readonly Func<DateTimeOffset> _clock;

    public LiquidityReversalScanner(
        IMarketDataFetcher fetcher,
        IAppLogger? logger = null,
        Func<DateTimeOffset>? clock = null)
    {
        _fetcher = fetcher ?? throw new ArgumentNullException(nameof(fetcher));
        _logger = logger;
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    public async Task<IReadOnlyList<LiquiditySetupScanResult>> ScanAsync(
        IReadOnlyList<string> symbols,
        KlineInterval interval,
        LiquidityReversalSettings settings,
        int candleCount = 400,
        int maxConcurrency = 4,
        IProgress<int>? progress = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(symbols);
        ArgumentNullException.ThrowIfNull(settings);

        var results = new System.Collections.Concurrent.ConcurrentBag<LiquiditySetupScanResult>();
        // A maxConcurrency of zero or below becomes 1, so the gate always lets work through.
        using var gate = new SemaphoreSlim(Math.Max(1, maxConcurrency));
        var done = 0;

        // Symbols differing only in letter case are scanned once.
        await Task.WhenAll(symbols.Distinct(StringComparer.OrdinalIgnoreCase).Select(async symbol =>
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                results.Add(await ScanOneAsync(symbol, interval, settings, candleCount, ct).ConfigureAwait(false));
            }
            finally
            {
                gate.Release();
                // Release runs in finally so a failed or cancelled scan still frees its slot;
                // progress counts finished symbols, including ones that ended with an error.
                progress?.Report(Interlocked.Increment(ref done));
            }
        })).ConfigureAwait(false);

        // Sorts by Rank, then by symbol ignoring case.
        return results.OrderBy(r => r.Rank).ThenBy(r => r.Symbol, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private async Task<LiquiditySetupScanResult> ScanOneAsync(
        string symbol,
        KlineInterval interval,
        LiquidityReversalSettings settings,
        int candleCount,
        CancellationToken ct)
    {
        try
        {
            var candles = await _fetcher.GetRecentCandlesAsync(symbol, interval, candleCount, ct).ConfigureAwait(false);
            if (candles is null || candles.Count == 0)
                return new LiquiditySetupScanResult { Symbol = symbol, Error = "داده‌ای نیامد" };

            // حذف کندل باز فعلی.
            var tfSeconds = (long)interval.ToTimeSpan().TotalSeconds;
            var last = candles[^1];
            // Times above 9,999,999,999 are taken as milliseconds, e.g. 1,700,000,000,000 becomes
            // 1,700,000,000 seconds.
            var lastOpenUnix = last.Time > 9_999_999_999L ? last.Time / 1000L : last.Time;
            // The candle is closed once its open time plus one interval, e.g. 3600 seconds for an
            // hour, is at or before now.
            var lastClosed = lastOpenUnix + tfSeconds <= _clock().ToUnixTimeSeconds();
            // An open last candle is dropped before evaluation, though LastPrice below still uses
            // its close.
            var closedOnly = lastClosed ? candles : candles.Take(candles.Count - 1).ToList();

            var result = LiquidityReversalSetupEngine.Evaluate(
                new LiquidityReversalInputs { Candles = closedOnly },
                settings);

            return new LiquiditySetupScanResult
            {
                Symbol = symbol,
                State = result.State,
                Direction = result.Direction switch
                {
                    SetupDirection.Long => "خرید",
                    SetupDirection.Short => "فروش",
                    _ => "—"
                },
                Summary = result.Summary,
                FvgBottom = result.FvgBottom,
                FvgTop = result.FvgTop,
                SuggestedStopLoss = result.SuggestedStopLoss,
                SignalPrice = result.SignalPrice,
                LastPrice = last.Close
            };
        }
        catch (OperationCanceledException)
        {
            // Rethrown so cancellation stops the whole scan instead of becoming an error row.
            throw;
        }
        catch (Exception ex)
        {
            // Other errors are logged and returned as that symbol's result.
            _logger?.Warning($"[LIQ-SCANNER] {symbol}: {ex.Message}", operation: nameof(ScanOneAsync));
            return new LiquiditySetupScanResult { Symbol = symbol, Error = ex.Message };
        }
    }
}
