// Stand-in for the vendor's public kline stream (WebSocket /ws/lens/public/{spot|linear}), which cannot be had:
// answers subscribe/unsubscribe/ping and, for each subscribed topic, sends the latest confirmed candle of that
// interval built from stubs/data/lens/candles.csv (CandleFile).
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace BELVEMEX.StandIn;

public static class LensKlineStream
{
    /// <summary>Topic interval → (bucket seconds, bucket offset); weeks start on Monday (1970-01-05).</summary>
    static readonly Dictionary<string, (long Seconds, long Offset)> Intervals = new()
    {
        ["60"] = (3600, 0), ["240"] = (14400, 0), ["D"] = (86400, 0), ["W"] = (604800, CandleFile.MondayWeeks),
    };

    public static void Map(WebApplication app)
    {
        app.Map("/ws/lens/public/{category}", async (HttpContext context, string category) =>
        {
            if (category is not ("spot" or "linear"))
                return Results.Json(new { code = "LENS_BAD_REQUEST", message = "The stream is spot or linear." }, statusCode: 404);
            // Only the header's presence is checked; any non-empty value is accepted, whereas the
            // server this stands in for refuses tokens, since the client invalidates a refused
            // one.
            if (string.IsNullOrEmpty(context.Request.Headers[LensMarketRoutes.SessionHeader]))
                return Results.Json(new { code = "LENS_NO_SESSION", message = "The stream needs the session header." }, statusCode: 401);
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.Json(new { code = "LENS_BAD_REQUEST", message = "A WebSocket request is expected." }, statusCode: 400);
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await ServeAsync(socket, category, context.RequestAborted);
            return Results.Empty;
        });
    }

    static async Task ServeAsync(WebSocket socket, string category, CancellationToken cancel)
    {
        var buffer = new byte[8192];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var text = await ReceiveAsync(socket, buffer, cancel);
                if (text is null) break;
                using var doc = JsonDocument.Parse(text);
                var op = doc.RootElement.TryGetProperty("op", out var o) ? o.GetString() : null;
                var args = doc.RootElement.TryGetProperty("args", out var a) && a.ValueKind == JsonValueKind.Array
                    ? a.EnumerateArray().Select(x => x.GetString() ?? "").ToArray() : [];
                if (op == "ping")
                {
                    await SendAsync(socket, new { op = "pong" }, cancel);
                    continue;
                }
                if (op is not ("subscribe" or "unsubscribe"))
                {
                    await SendAsync(socket, new { success = false, op, ret_msg = "unknown op" }, cancel);
                    continue;
                }
                await SendAsync(socket, new { success = true, op, args }, cancel);
                // Each subscribed topic gets a single confirmed snapshot; unlike a live kline
                // stream, nothing more is pushed afterwards.
                if (op == "subscribe")
                    foreach (var topic in args)
                        if (LastConfirmed(topic, category) is { } data)
                            await SendAsync(socket, new { topic, type = "snapshot", data = new[] { data } }, cancel);
            }
            if (socket.State == WebSocketState.CloseReceived)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, cancel);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or JsonException) { }
    }

    /// <summary>"kline.&lt;interval&gt;.&lt;symbol&gt;" → the last bucket of that interval the file holds completely.</summary>
    static object? LastConfirmed(string topic, string category)
    {
        var parts = topic.Split('.');
        if (parts.Length != 3 || parts[0] != "kline" || !Intervals.TryGetValue(parts[1], out var iv)) return null;
        var series = CandleFile.Find(parts[2]);
        if (series is null || series.Category != category || series.Candles.Count == 0) return null;
        var end = series.Candles[^1].Time + series.StepSeconds;
        var start = ((end - iv.Offset) / iv.Seconds - 1) * iv.Seconds + iv.Offset;
        var rows = series.Candles.Where(c => c.Time >= start && c.Time < start + iv.Seconds).ToList();
        if (series.Candles[0].Time > start || rows.Count == 0) return null;
        var bar = CandleFile.Aggregate(rows, iv.Seconds, iv.Offset)[0];
        string S(decimal d) => d.ToString(CultureInfo.InvariantCulture);
        return new
        {
            start = start * 1000, end = (start + iv.Seconds) * 1000 - 1, interval = parts[1],
            open = S(bar.Open), close = S(bar.Close), high = S(bar.High), low = S(bar.Low),
            volume = S(bar.Volume), confirm = true, timestamp = end * 1000,
        };
    }

    static async Task<string?> ReceiveAsync(WebSocket socket, byte[] buffer, CancellationToken cancel)
    {
        using var text = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, cancel);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            text.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(text.ToArray());
    }

    static Task SendAsync(WebSocket socket, object message, CancellationToken cancel) =>
        socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(message), WebSocketMessageType.Text, true, cancel);
}
