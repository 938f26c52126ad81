/*
 * Streams closed candles for a single symbol over a WebSocket, subscribing one kline topic per
 * enabled timeframe and reconnecting with exponential backoff until stopped. StartAsync,
 * UpdateTimeframesAsync and StopAsync serialize on one lifecycle semaphore and replace a
 * background RunAsync task, which owns the socket, the ping loop and the receive loop. The run
 * loop reads the shared timeframe set each time it subscribes, so a reconnect always uses the
 * latest set. Each received message is parsed into confirmed candles and raised through
 * ClosedCandleReceived, while connection progress is reported through StateChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using Serilog;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;

internal sealed class LiquidityMssGapPublicFeed :
    ILiquidityMssGapFeed,
    IAsyncDisposable
{
    private readonly ILiquidityMssGapFeedEndpointResolver _endpointResolver;
    /// <summary>
    /// Optional hook invoked on every fresh socket with the endpoint it is about to connect to, so
    /// options can be set before ConnectAsync.
    /// </summary>
    private readonly Action<ClientWebSocket, Uri>? _prepareSocket;
    /// <summary>
    /// Owned by the current run and swapped only while _lifecycle is held; StopCoreAsync clears
    /// both of these before cancelling.
    /// </summary>
    private CancellationTokenSource? _runCancellation;
    private Task? _runTask;
    /// <summary>
    /// Set by the run loop only after the initial subscribe succeeds, and read by
    /// UpdateTimeframesAsync to decide between sending a topic diff and doing a full restart.
    /// </summary>
    private volatile ClientWebSocket? _liveSocket;
    /// <summary>
    /// Serializes start, update and stop, so at most one run task is being created or torn down at
    /// a time.
    /// </summary>
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    /// <summary>
    /// Serializes sends because both the ping loop and topic updates write to the same socket.
    /// </summary>
    private readonly SemaphoreSlim _sendGate = new(1, 1);
    /// <summary>
    /// Array order fixes the topic order; CanonicalTimeframe holds the reverse mapping and must be
    /// kept in step with this table.
    /// </summary>
    private static readonly (string Interval, string Topic)[] TopicMap =
    [
        ("1H", "60"),
        ("4H", "240"),
        ("1D", "D"),
        ("1W", "W")
    ];
    /// <summary>
    /// Replaced wholesale with an ordinal copy instead of being mutated, so readers on the run loop
    /// see either the old set or the new one, never a partial one.
    /// </summary>
    private volatile IReadOnlySet<string> _enabledTimeframes =
        new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Recomputed on every read, so each subscribe reflects whatever set was stored most recently.
    /// </summary>
    private string[] ActiveTopics => TopicsFor(_enabledTimeframes);

    /// <summary>
    /// نگاشتِ بازهٔ قابلِ\u200Cاشتراکِ ما به تاپیکِ بایبیتِ V5 (ترتیبِ پایدار: 1H,4H,1D,1W).
    /// فقط بازه\u200Cهای «روشن\u200Cشده» تاپیک می\u200Cگیرند.
    /// </summary>
    internal static string[] TopicsFor(IReadOnlySet<string> enabledTimeframes)
    {
        ArgumentNullException.ThrowIfNull(enabledTimeframes);
        // Filters the table rather than the input, so unknown timeframe strings are ignored and
        // the output follows table order. Example: {"1D","1H","5m"} gives ["60","D"].
        return TopicMap
            .Where(entry => enabledTimeframes.Contains(entry.Interval))
            .Select(entry => entry.Topic)
            .ToArray();
    }

    /// <summary>
    /// تفاضلِ دو مجموعهٔ بازه: زیرمجموعهٔ خاموش\u200Cشده (قبل هست، بعد نیست) و روشن\u200Cشده
    /// (بعد هست، قبل نیست) — روی نمایندهٔ تاپیکِ بایبیت.
    /// </summary>
    internal static (string[] Removed, string[] Added) TopicDiff(
        IReadOnlySet<string> before,
        IReadOnlySet<string> after)
    {
        // Example: before {1H,4H} and after {4H,1D} give Removed ["60"] and Added ["D"]; identical
        // sets give two empty arrays.
        var beforeTopics = TopicsFor(before);
        var afterTopics = TopicsFor(after);
        return (
            beforeTopics.Except(afterTopics, StringComparer.Ordinal).ToArray(),
            afterTopics.Except(beforeTopics, StringComparer.Ordinal).ToArray());
    }

    internal LiquidityMssGapPublicFeed(
        ILiquidityMssGapFeedEndpointResolver endpointResolver,
        Action<ClientWebSocket, Uri>? prepareSocket = null)
    {
        _endpointResolver = endpointResolver
                            ?? throw new ArgumentNullException(nameof(endpointResolver));
        _prepareSocket = prepareSocket;
    }

    /// <summary>
    /// Replaces the resolved endpoint on every connect attempt, but only after the resolver reports
    /// the context as available.
    /// </summary>
    internal Uri? EndpointOverrideForTests { get; set; }

    internal IReadOnlySet<string> EnabledTimeframesForTests => _enabledTimeframes;

    public event Action<
        LiquidityMssGapFeedContext,
        ClosedCandleV1>? ClosedCandleReceived;

    public event Action<
        LiquidityMssGapFeedContext,
        LiquidityMssGapFeedState,
        string?>? StateChanged;

    public async Task StartAsync(
        LiquidityMssGapFeedContext context,
        IReadOnlySet<string> enabledTimeframes,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(context.Exchange);
        ArgumentException.ThrowIfNullOrWhiteSpace(context.MarketType);
        ArgumentException.ThrowIfNullOrWhiteSpace(context.Symbol);
        ArgumentNullException.ThrowIfNull(enabledTimeframes);

        // Not released until the previous run has been awaited, so a concurrent stop or update
        // waits for the restart to finish.
        await _lifecycle.WaitAsync(cancellationToken)
            .ConfigureAwait(false);
        try
        {
            await StartCoreAsync(
                    context,
                    enabledTimeframes,
                    cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    /// <summary>
    /// Expects _lifecycle to be held. UpdateTimeframesAsync reaches this method without
    /// StartAsync's checks, so the context is validated again here.
    /// </summary>
    private async Task StartCoreAsync(
        LiquidityMssGapFeedContext context,
        IReadOnlySet<string> enabledTimeframes,
        CancellationToken cancellationToken) {
        ArgumentException.ThrowIfNullOrWhiteSpace(context.Exchange);
        ArgumentException.ThrowIfNullOrWhiteSpace(context.MarketType);
        ArgumentException.ThrowIfNullOrWhiteSpace(context.Symbol);

        // Stored before the old run is stopped, so the new run subscribes with this set.
        _enabledTimeframes =
            new HashSet<string>(enabledTimeframes, StringComparer.Ordinal);
        // Cancels and awaits any previous run first, so two loops never share the events or
        // _liveSocket.
        await StopCoreAsync().ConfigureAwait(false);
        _runCancellation = CancellationTokenSource
            .CreateLinkedTokenSource(cancellationToken);
        // Not awaited: the method returns once RunAsync reaches its first real await. Resolution
        // and the first Unavailable or Connecting event therefore happen on the caller's thread,
        // before this call returns.
        _runTask = RunAsync(context, _runCancellation.Token);
    }

    /// <summary>
    /// تغییرِ زندهٔ بازهها: وقتی اتصال باز است فقط تفاضل اشتراک میشود — بدونِ
    /// قطع\u200Cوصل، بدونِ REST. اگر سوکت بسته باشد (در راهاندازی) مسیرِ معمول StartAsync.
    /// </summary>
    public async Task UpdateTimeframesAsync(
        LiquidityMssGapFeedContext context,
        IReadOnlySet<string> enabledTimeframes,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(enabledTimeframes);

        await _lifecycle.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Captured once so that the state check and the sends below all act on the same socket
            // instance.
            var socket = _liveSocket;
            // When no subscribed socket is open (no run yet, between reconnects, or unavailable),
            // a diff has nothing to apply to, so a full start subscribes from scratch.
            if (socket is null || socket.State != WebSocketState.Open)
            {
                await StartCoreAsync(
                        context,
                        enabledTimeframes,
                        cancellationToken)
                    .ConfigureAwait(false);
                return;
            }

            var needsRestart = false;
            // The diff is taken against the stored set and the new set is stored right away, so
            // any reconnect or restart after this point subscribes to the new topics.
            var (removed, added) = TopicDiff(_enabledTimeframes, enabledTimeframes);
            _enabledTimeframes =
                new HashSet<string>(enabledTimeframes, StringComparer.Ordinal);
            if (removed.Length == 0 && added.Length == 0)
            {
                return;
            }

            try
            {
                // unsubscribe تاپیک\u200Cهایی که خاموش شدند، subscribe تازهها؛
                // اگر یکی از دو ارسال انجام نشود سوکت از مسیرِ معمولِ راه\u200Cاندازی بازسازی میشود.
                var sentRemoved = await SendOpAsync(
                        socket,
                        "unsubscribe",
                        removed,
                        context.Symbol,
                        cancellationToken)
                    .ConfigureAwait(false);
                var sentAdded = await SendOpAsync(
                        socket,
                        "subscribe",
                        added,
                        context.Symbol,
                        cancellationToken)
                    .ConfigureAwait(false);
                // A false result means the socket left the Open state before the send, so the
                // server's subscriptions no longer match the stored set.
                if (!sentRemoved || !sentAdded)
                {
                    needsRestart = true;
                }
                else
                {
                    Log.Debug(
                        "[LMG-FEED] Topics updated for {Symbol}: -[{Removed}] +[{Added}] " +
                        "(بدونِ قطعِ اتصال)",
                        context.Symbol,
                        string.Join(",", removed),
                        string.Join(",", added));
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Log.Warning(
                    "[LMG-FEED] تعویضِ تاپیک ناموفق ({Message}) — راه\u200Cاندازیِ کامل.",
                    exception.Message);
                needsRestart = true;
            }

            // The restart runs outside the catch, while the lifecycle lock is still held;
            // cancellation of the caller's token skips it and propagates.
            if (needsRestart)
            {
                await StartCoreAsync(
                        context,
                        enabledTimeframes,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    public async Task StopAsync()
    {
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try
        {
            await StopCoreAsync().ConfigureAwait(false);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    /// <summary>
    /// Fields are cleared before anything is awaited, so a second stop returns immediately at the
    /// null check below.
    /// </summary>
    private async Task StopCoreAsync() {
        var cancellation = _runCancellation;
        var task = _runTask;
        _runCancellation = null;
        _runTask = null;
        if (cancellation is null)
        {
            return;
        }

        // Cancelling stops the receive loop, the ping loop and any backoff delay, all of which
        // observe this token or a token linked to it.
        cancellation.Cancel();
        try
        {
            if (task is not null)
            {
                // Cancellation surfaces here mainly from the backoff Task.Delay and is swallowed;
                // other exceptions from the run task reach the caller of StopAsync.
                await task.ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Disposed only after the run task has finished, so the loop never observes a disposed
            // token source.
            cancellation.Dispose();
        }
    }

    private async Task RunAsync(
        LiquidityMssGapFeedContext context,
        CancellationToken cancellationToken)
    {
        // Resolved once per run, so a change in endpoint availability takes effect only on the
        // next StartAsync.
        var resolution = _endpointResolver.Resolve(context);
        // An unavailable context ends the run without retrying and without a Stopped event.
        if (!resolution.IsAvailable)
        {
            Log.Information(
                "[LMG-FEED] {Exchange}/{Market}/{Symbol} پشتیبانی نمی\u200Cشود: {Reason}",
                context.Exchange,
                context.MarketType,
                context.Symbol,
                resolution.Reason);
            PublishState(
                context,
                LiquidityMssGapFeedState.Unavailable,
                resolution.Reason);
            return;
        }

        // Counts failed attempts since the last successful subscription and drives both the
        // Connecting versus Reconnecting state and the backoff length.
        var reconnectAttempt = 0;
        while (!cancellationToken.IsCancellationRequested)
        {
            // Each attempt uses a new socket, because a ClientWebSocket cannot reconnect once it
            // has connected or failed.
            using var socket = new ClientWebSocket();
            // Linked to the run token but also cancelled on its own when the receive loop ends, so
            // it stops only this attempt's ping loop.
            using var connectionCancellation = CancellationTokenSource
                .CreateLinkedTokenSource(cancellationToken);
            try
            {
                PublishState(
                    context,
                    reconnectAttempt == 0
                        ? LiquidityMssGapFeedState.Connecting
                        : LiquidityMssGapFeedState.Reconnecting,
                    null);

                // Transport-level keep-alive, separate from the application ping that
                // PingLoopAsync sends.
                socket.Options.KeepAliveInterval = TimeSpan.FromSeconds(20);
                var endpoint = EndpointOverrideForTests ?? resolution.Endpoint!;
                Log.Debug("[LMG-FEED] Connecting {Symbol} → {Endpoint}", context.Symbol, endpoint);
                _prepareSocket?.Invoke(socket, endpoint);
                await socket.ConnectAsync(endpoint, cancellationToken)
                    .ConfigureAwait(false);
                if (!await SubscribeAsync(
                            socket,
                            context.Symbol,
                            cancellationToken)
                        .ConfigureAwait(false))
                {
                    Log.Warning(
                        "[LMG-FEED] اشتراکِ اولیهٔ {Symbol} روی سیم نرفت — تلاشِ دوباره با عقب\u200Cنشینی.",
                        context.Symbol);
                    // The jump leaves the try, so the finally block below still runs and closes
                    // the socket before the backoff.
                    goto Backoff;
                }
                Log.Debug(
                    "[LMG-FEED] Subscribed {Symbol} to {Topics}",
                    context.Symbol,
                    string.Join(",", ActiveTopics));
                // Published only after the subscribe succeeded, so topic updates never race the
                // initial subscription on a half-ready socket.
                _liveSocket = socket;
                PublishState(
                    context,
                    LiquidityMssGapFeedState.Connected,
                    null);
                // Resetting here makes a drop after a good connection retry quickly: the next
                // backoff is attempt 1, which is 2 seconds.
                reconnectAttempt = 0;

                var pingTask = PingLoopAsync(socket, connectionCancellation.Token);
                try
                {
                    // Runs with the run token, not the connection token; it returns when the
                    // server closes, and the loop below then reconnects.
                    await ReceiveLoopAsync(
                            socket,
                            context,
                            cancellationToken)
                        .ConfigureAwait(false);
                }
                finally
                {
                    connectionCancellation.Cancel();
                    try
                    {
                        // Cancellation from the ping loop is expected here. A send failure from
                        // the ping loop is rethrown out of this finally and is reported as a fault
                        // by the outer catch.
                        await pingTask.ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
            catch (OperationCanceledException)
                when (cancellationToken.IsCancellationRequested)
            {
                // Only cancellation of the run itself ends the loop; a cancellation raised by
                // anything else falls through to the general catch and is retried.
                break;
            }
            catch (Exception exception)
            {
                Log.Warning(
                    exception,
                    "[LMG-FEED] Fault for {Symbol}: {Message}",
                    context.Symbol,
                    exception.Message);
                PublishState(
                    context,
                    LiquidityMssGapFeedState.Faulted,
                    exception.Message);
            }
            finally
            {
                // Cleared only when it still refers to this attempt's socket, so a newer socket is
                // never cleared.
                if (ReferenceEquals(_liveSocket, socket))
                {
                    _liveSocket = null;
                }

                // When the run is stopping, the socket is aborted at once instead of waiting for a
                // graceful close handshake.
                if (cancellationToken.IsCancellationRequested)
                {
                    socket.Abort();
                }
                else if (socket.State is WebSocketState.Open or
                         WebSocketState.CloseReceived)
                {
                    // A close that fails or exceeds the 2-second timeout falls back to Abort, so
                    // teardown never blocks the retry loop for long.
                    try
                    {
                        using var closeTimeout = new CancellationTokenSource(
                            TimeSpan.FromSeconds(2));
                        await socket.CloseAsync(
                                WebSocketCloseStatus.NormalClosure,
                                "LMG context closed",
                                closeTimeout.Token)
                            .ConfigureAwait(false);
                    }
                    catch
                    {
                        socket.Abort();
                    }
                }
            }

            // Reached after a failed subscribe, a fault, or a server-side close; all three paths
            // share one backoff.
            Backoff:
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            reconnectAttempt++;
            // Delay is 2^min(attempt,5) seconds capped at 30: attempts 1 to 4 give 2, 4, 8 and 16;
            // attempt 5 gives 32, which is capped to 30; later attempts stay at 30. Capping the
            // exponent keeps the shift small however many attempts fail.
            var delay = TimeSpan.FromSeconds(
                Math.Min(30, 1 << Math.Min(reconnectAttempt, 5)));
            PublishState(
                context,
                LiquidityMssGapFeedState.Reconnecting,
                $"Retry in {delay.TotalSeconds:0}s");
            // Cancellation during this delay throws out of RunAsync, and StopCoreAsync swallows
            // it.
            await Task.Delay(delay, cancellationToken)
                .ConfigureAwait(false);
        }

        // Reached only when the loop exits through a break on cancellation.
        PublishState(context, LiquidityMssGapFeedState.Stopped, null);
    }

    private async Task ReceiveLoopAsync(
        ClientWebSocket socket,
        LiquidityMssGapFeedContext context,
        CancellationToken cancellationToken)
    {
        // One reusable buffer per connection, handed to WebSocketText.ReceiveAsync on every read.
        var buffer = new byte[32 * 1024];
        while (socket.State == WebSocketState.Open && !cancellationToken.IsCancellationRequested)
        {
            string? messageText = await WebSocketText.ReceiveAsync(
                    socket,
                    buffer,
                    cancellationToken)
                .ConfigureAwait(false);

            // A null message is treated as the end of the connection and ends this loop; an empty
            // one is skipped, and the loop continues.
            if (messageText is null)
            {
                return;
            }
            if (messageText.Length == 0)
            {
                continue;
            }

            // Handlers run synchronously on the receive loop, so a slow handler delays reading the
            // next message.
            var candles = ParseConfirmedKlines(messageText, context);
            foreach (var candle in candles)
            {
                try
                {
                    ClosedCandleReceived?.Invoke(context, candle);
                }
                catch
                {
                    // خطای هیچ مصرفکنندهای حلقهٔ دریافت را نمیبندد.
                }
            }
        }
    }

    private async Task<bool> SubscribeAsync(
        ClientWebSocket socket,
        string symbol,
        CancellationToken cancellationToken)
    {
        return await SendOpAsync(
                socket,
                "subscribe",
                ActiveTopics,
                symbol,
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Topic strings become arguments of the form kline.{topic}.{symbol}. For example, subscribe
    /// with ["60","D"] and BTCUSDT serializes to
    /// {"op":"subscribe","args":["kline.60.BTCUSDT","kline.D.BTCUSDT"]}.
    /// </summary>
    private async Task<bool> SendOpAsync(
        ClientWebSocket socket,
        string op,
        IReadOnlyCollection<string> topics,
        string symbol,
        CancellationToken cancellationToken)
    {
        // An empty topic list counts as a success without sending anything, so a diff that only
        // adds or only removes sends a single frame.
        if (topics.Count == 0)
        {
            return true;
        }

        var arguments = topics.Select(interval => $"kline.{interval}.{symbol}").ToArray();
        var payload = JsonSerializer.SerializeToUtf8Bytes(new { op, args = arguments });
        return await SendGuardedAsync(socket, payload, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns false without sending when the socket is no longer open; exceptions thrown by
    /// SendAsync propagate after the gate is released.
    /// </summary>
    private async Task<bool> SendGuardedAsync(
        ClientWebSocket socket,
        ReadOnlyMemory<byte> payload,
        CancellationToken cancellationToken)
    {
        await _sendGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Checked inside the gate so that a preceding send holding the gate cannot leave this
            // check stale.
            if (socket.State != WebSocketState.Open)
            {
                return false;
            }

            await socket.SendAsync(
                    payload,
                    WebSocketMessageType.Text,
                    endOfMessage: true,
                    cancellationToken)
                .ConfigureAwait(false);
            return true;
        }
        finally
        {
            _sendGate.Release();
        }
    }

    /// <summary>
    /// Runs for the lifetime of one connection; the first ping goes out after 20 seconds, not
    /// immediately.
    /// </summary>
    private async Task PingLoopAsync(
        ClientWebSocket socket,
        CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(20));
        var payload = "{\"op\":\"ping\"}"u8.ToArray();
        // WaitForNextTickAsync throws OperationCanceledException on cancellation, and the caller
        // swallows it.
        while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
        {
            if (socket.State != WebSocketState.Open)
            {
                return;
            }

            // A false result (socket not open) is ignored here, and the next tick returns through
            // the state check above.
            await SendGuardedAsync(socket, payload, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Converts one text frame into closed candles for the given context. Anything that is not a
    /// well-formed kline message for this symbol and a known interval produces an empty list, not
    /// an error.
    /// </summary>
    internal static IReadOnlyList<ClosedCandleV1>
        ParseConfirmedKlines(
            string json,
            LiquidityMssGapFeedContext context)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            // Frames without a topic, such as acknowledgements and pong replies, yield nothing.
            if (!root.TryGetProperty("topic", out var topicElement))
            {
                return [];
            }

            var topic = topicElement.GetString();
            if (string.IsNullOrWhiteSpace(topic))
            {
                return [];
            }

            var parts = topic.Split('.', StringSplitOptions.RemoveEmptyEntries);
            // Example: "kline.60.BTCUSDT" splits into three parts and matches only when the
            // context symbol is exactly BTCUSDT under ordinal comparison.
            if (parts.Length != 3 ||
                !string.Equals(parts[0], "kline", StringComparison.Ordinal) ||
                !string.Equals(parts[2], context.Symbol, StringComparison.Ordinal))
            {
                return [];
            }

            // Intervals absent from the reverse mapping, such as a topic that was never enabled,
            // are dropped here.
            var timeframe = CanonicalTimeframe(parts[1]);
            if (timeframe is null ||
                !root.TryGetProperty("data", out var data) ||
                data.ValueKind != JsonValueKind.Array)
            {
                return [];
            }

            var result = new List<ClosedCandleV1>();
            foreach (var item in data.EnumerateArray())
            {
                // Only candles whose confirm flag is JSON true are treated as closed; in-progress
                // updates are skipped.
                if (!item.TryGetProperty("confirm", out var confirm) ||
                    confirm.ValueKind != JsonValueKind.True)
                {
                    continue;
                }

                // start is read as Unix milliseconds; the close time is derived from the open time
                // plus the timeframe's duration, not read from the message.
                var start = item.GetProperty("start").GetInt64();
                var openTime = DateTimeOffset
                    .FromUnixTimeMilliseconds(start)
                    .ToUniversalTime();
                result.Add(new ClosedCandleV1
                {
                    Key = new CandleKeyV1
                    {
                        Exchange = context.Exchange,
                        MarketType = context.MarketType,
                        Symbol = context.Symbol,
                        Timeframe = timeframe,
                        OpenTimeUtc = openTime
                    },
                    CloseTimeUtc = openTime + LiquidityMssGapFeedTimeframes
                        .Duration(timeframe),
                    Open = Decimal(item, "open"),
                    High = Decimal(item, "high"),
                    Low = Decimal(item, "low"),
                    Close = Decimal(item, "close"),
                    Volume = Decimal(item, "volume")
                });
            }
            // Sorted ascending by open time so consumers receive the oldest candle first within a
            // message.
            return result
                .OrderBy(candle => candle.Key.OpenTimeUtc)
                .ToArray();
        }
        catch (Exception exception)
            when (exception is JsonException or FormatException
                or OverflowException or KeyNotFoundException)
        {
            // One bad item, such as a missing field or an unparsable number, discards every candle
            // from the whole message.
            return [];
        }
    }

    /// <summary>
    /// Values must be JSON strings. NumberStyles.Float with the invariant culture accepts "-0.25"
    /// and "1.5e3", but a value such as "1,234" raises FormatException.
    /// </summary>
    private static decimal Decimal(JsonElement item, string propertyName)
    {
        return decimal.Parse(
            item.GetProperty(propertyName).GetString()!,
            NumberStyles.Float,
            CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Inverse of TopicMap: it turns a topic interval back into the timeframe name used in candle
    /// keys.
    /// </summary>
    private static string? CanonicalTimeframe(string interval)
    {
        return interval switch
        {
            "60" => "1H",
            "240" => "4H",
            "D" => "1D",
            "W" => "1W",
            _ => null
        };
    }

    /// <summary>
    /// Runs on whichever thread is driving the run loop, including the StartAsync caller's thread
    /// before its first await.
    /// </summary>
    private void PublishState(
        LiquidityMssGapFeedContext context,
        LiquidityMssGapFeedState state,
        string? detail)
    {
        try
        {
            StateChanged?.Invoke(context, state, detail);
        }
        catch
        {
            // خطای مصرفکنندهٔ وضعیت حلقهٔ اتصال را متوقف نمیکند.
        }
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync().ConfigureAwait(false);
        // Disposed only after StopAsync has released it, so no lifecycle call is still waiting on
        // it; later start or stop calls would fail on the disposed semaphore.
        _lifecycle.Dispose();
    }
}
