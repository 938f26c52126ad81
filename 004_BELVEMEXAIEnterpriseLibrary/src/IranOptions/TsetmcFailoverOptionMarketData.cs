/*
 * Routes each option-market query to a server source first and, when that source is unavailable,
 * to a desktop source. Once an unavailability error occurs, every call goes straight to the
 * desktop source until the `StayOnFallback` window ends. After that, the server is tried again.
 * The `_gate` lock guards the two shared fields: the fallback deadline and the source that last
 * answered. `LastAnswer` reports from whichever source answered last. IV rank is only ever asked
 * of the server.
 */
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using System.Net.Http;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>سرور خراب → خواندن این رایانه</summary>
public sealed class TsetmcFailoverOptionMarketData : ITsetmcOptionMarketData
{
    /// <summary>مدت ماندن روی منبع پشتیبان پس از خرابی سرور</summary>
    public static readonly TimeSpan StayOnFallback = TimeSpan.FromMinutes(2);

    private readonly ITsetmcOptionMarketData _server;
    private readonly ITsetmcOptionMarketData _desktop;
    private readonly TimeProvider _time;
    private readonly object _gate = new();

    /// <summary>
    /// Null until some call succeeds; it is set only after a successful call, so a failed call
    /// never changes which source `LastAnswer` reads.
    /// </summary>
    private ITsetmcOptionMarketData? _lastSource;
    /// <summary>
    /// `MinValue` puts any current time past the deadline, so a new instance starts on the server.
    /// </summary>
    private DateTime _fallbackUntil = DateTime.MinValue;

    public TsetmcFailoverOptionMarketData(ITsetmcOptionMarketData server,
                                          ITsetmcOptionMarketData desktop,
                                          TimeProvider? time = null)
    {
        _server = server ?? throw new ArgumentNullException(nameof(server));
        _desktop = desktop ?? throw new ArgumentNullException(nameof(desktop));
        _time = time ?? TimeProvider.System;
    }

    /// <summary>اکنون منبع پشتیبان به جای سرور پاسخ می‌دهد</summary>
    public bool OnFallback
    {
        get
        {
            lock (_gate)
            {
                // The comparison is strict, so at exactly the deadline the server is tried again.
                return _time.GetUtcNow().UtcDateTime < _fallbackUntil;
            }
        }
    }

    /// <inheritdoc/>
    public TsetmcAnswerInfo? LastAnswer
    {
        get
        {
            ITsetmcOptionMarketData? source;
            lock (_gate)
            {
                source = _lastSource;
            }

            // Before any call has succeeded, the server's own answer info is reported.
            return (source ?? _server).LastAnswer;
        }
    }

    public Task<IReadOnlyList<TsetmcUnderlyingInfo>> GetUnderlyingsAsync(CancellationToken cancellationToken = default) =>
        RunAsync(d => d.GetUnderlyingsAsync(cancellationToken), cancellationToken);

    /// <inheritdoc/>
    public Task<IReadOnlyList<OptionInstrumentDto>> GetChainAsync(string underlying, CancellationToken cancellationToken = default) =>
        RunAsync(d => d.GetChainAsync(underlying, cancellationToken), cancellationToken);

    /// <inheritdoc/>
    public Task<IReadOnlyList<OptionTickerDto>> GetTickersAsync(string underlying,
                                                 string? expDate = null,
                                                 CancellationToken cancellationToken = default) =>
        RunAsync(d => d.GetTickersAsync(underlying, expDate, cancellationToken), cancellationToken);

    /// <summary>رتبهٔ IV فقط از سرور؛ روی پشتیبان یا هنگام خرابی سرور null</summary>
    public async Task<TsetmcIvRankInfo?> GetIvRankAsync(string underlying,
                                         CancellationToken cancellationToken = default)
    {
        // During the fallback window this returns null without asking either source, because the
        // desktop source is not used for IV rank.
        if (OnFallback)
        {
            return null;
        }

        try
        {
            // A failure here neither starts the fallback window nor changes `_lastSource`; it only
            // yields null.
            return await _server.GetIvRankAsync(underlying, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (IsUnavailable(ex, cancellationToken))
        {
            return null;
        }
    }

    /// <summary>
    /// اول از سرور می‌پرسد؛ اگر در دسترس نبود، تا <see cref="StayOnFallback"/> به منبع پشتیبان می‌رود.
    /// </summary>
    private async Task<T> RunAsync<T>(Func<ITsetmcOptionMarketData, Task<T>> call, CancellationToken ct)
    {
        if (!OnFallback)
        {
            try
            {
                var value = await call(_server).ConfigureAwait(false);
                lock (_gate)
                {
                    _lastSource = _server;
                }

                return value;
            }
            catch (Exception ex) when (IsUnavailable(ex, ct))
            {
                lock (_gate)
                {
                    // Each server failure restarts the window from now. Example: a failure at time
                    // T with the 2-minute window sends calls to the desktop source until T+2m.
                    _fallbackUntil = _time.GetUtcNow().UtcDateTime + StayOnFallback;
                }
            }
        }

        // Reached both while the window is open and right after a server failure. Exceptions from
        // the desktop source propagate to the caller unchanged, and the window stays set.
        var shifted = await call(_desktop).ConfigureAwait(false);
        lock (_gate)
        {
            _lastSource = _desktop;
        }

        return shifted;
    }

    /// <summary>
    /// خطای در دسترس نبودن منبع، نه لغو از سوی فراخواننده
    /// </summary>
    private static bool IsUnavailable(Exception ex, CancellationToken ct) =>
        ex is TsetmcSourceUnavailableException or HttpRequestException ||
        (ex is OperationCanceledException && !ct.IsCancellationRequested);
}
