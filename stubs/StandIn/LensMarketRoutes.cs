// Stand-in for the vendor's market routes (GET /api/lens/v1/market/instruments and /kline), which cannot be had:
// serves stubs/data/lens/candles.csv (CandleFile), filtered by category, symbol and time, aggregated and limited.
namespace BELVEMEX.StandIn;

public static class LensMarketRoutes
{
    public const string SessionHeader = "X-BELVEMEX-Lens-Session";

    public static void Map(WebApplication app)
    {
        app.MapGet("/api/lens/v1/market/instruments", (HttpRequest request) =>
            Refusal(request) ?? Results.Json(new
            {
                instruments = CandleFile.Load().Select(s => new { symbol = s.Symbol, category = s.Category, tickSize = s.TickSize }),
            }));

        app.MapGet("/api/lens/v1/market/kline", (HttpRequest request) =>
        {
            // As on the stream, any non-empty session header passes here, unlike the real server,
            // which refuses some tokens.
            if (Refusal(request) is { } refused) return refused;
            var q = request.Query;
            if (!int.TryParse(q["interval"], out var minutes) || minutes <= 0
                || !int.TryParse(q["limit"], out var limit) || limit is < 1 or > 5000
                || !Ms(q["start"], long.MinValue, out var start) || !Ms(q["end"], long.MaxValue, out var end))
                return Error(400, "LENS_BAD_REQUEST", "interval (minutes), limit (1..5000), start and end (ms) must be numbers.");
            var series = CandleFile.Find(q["symbol"].ToString());
            if (series is null || series.Category != q["category"])
                return Results.Json(new { candles = Array.Empty<object>() });
            var seconds = minutes * 60L;
            if (seconds % series.StepSeconds != 0)
                return Error(400, "LENS_BAD_REQUEST", $"The interval must be a multiple of {series.StepSeconds / 60} minutes.");
            var candles = CandleFile.Aggregate(series.Candles, seconds, seconds % 604800 == 0 ? CandleFile.MondayWeeks : 0)
                .Where(c => c.Time * 1000 >= start && c.Time * 1000 <= end).TakeLast(limit)
                .Select(c => new { time = c.Time, open = c.Open, high = c.High, low = c.Low, close = c.Close, volume = c.Volume });
            return Results.Json(new { candles });
        });
    }

    /// <summary>A request without a session header is refused in the server's {code,message} shape.</summary>
    static IResult? Refusal(HttpRequest request) =>
        string.IsNullOrEmpty(request.Headers[SessionHeader])
            ? Error(401, "LENS_NO_SESSION", "A market request needs the session header.")
            : null;

    static IResult Error(int status, string code, string message) => Results.Json(new { code, message }, statusCode: status);

    static bool Ms(string? text, long otherwise, out long value)
    {
        value = otherwise;
        return string.IsNullOrEmpty(text) || long.TryParse(text, out value);
    }
}
