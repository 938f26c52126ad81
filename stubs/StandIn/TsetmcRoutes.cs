// Stand-in for TSETMC (cdn.tsetmc.com), which cannot be reached from here. It serves, from the files in
// data/tsetmc/, the three public JSON routes the options library reads, at TSETMC's own paths:
//   GET /api/Instrument/GetInstrumentOptionMarketWatch/{0|1|2}   (relay base for TsetmcDirectFetchRoute:
//       https://127.0.0.1:<port>/api/Instrument/GetInstrumentOptionMarketWatch; 1 = bourse, 2 = fara-bourse, 0 = both)
//   GET /api/BestLimits/{insCode}
//   GET /api/ClosingPrice/GetClosingPriceDailyList/{insCode}/{count}   (count 0 = whole series, newest first)
// The rows are served as of the day it runs: their dates move forward by DaysMoved, remainedDay follows the moved endDate.
using System.Globalization;
using System.Text.Json.Nodes;

namespace BELVEMEX.StandIn;

public static class TsetmcRoutes
{
    static string Data(string name) => Path.Combine(StandInApp.DataFolder, "tsetmc", name);

    public static void Map(WebApplication app)
    {
        app.MapGet("/api/Instrument/GetInstrumentOptionMarketWatch/{scope}", (string scope) =>
        {
            if (scope is not ("0" or "1" or "2")) return Results.NotFound();
            var rows = new JsonArray();
            var now = DateTime.UtcNow;
            var (today, moved) = (Today(now), DaysMoved(now));
            foreach (var market in scope == "0" ? new[] { "1", "2" } : [scope])
                foreach (var row in JsonNode.Parse(File.ReadAllText(Data($"marketwatch-{market}.json")))!["instrumentOptMarketWatch"]!.AsArray())
                {
                    var copy = row!.DeepClone();
                    copy["beginDate"] = Moved((string)copy["beginDate"]!, moved);
                    copy["endDate"] = Moved((string)copy["endDate"]!, moved);
                    copy["remainedDay"] = Date((string)copy["endDate"]!).DayNumber - today.DayNumber;
                    rows.Add(copy);
                }
            return Results.Json(new JsonObject { ["instrumentOptMarketWatch"] = rows });
        });

        app.MapGet("/api/BestLimits/{insCode}", (string insCode) =>
            !insCode.All(char.IsAsciiDigit) ? Results.BadRequest()
            : Results.Json(new JsonObject { ["bestLimits"] = new JsonArray([.. Rows("bestlimits.csv", insCode)]) }));

        app.MapGet("/api/ClosingPrice/GetClosingPriceDailyList/{insCode}/{count:int}", (string insCode, int count) =>
        {
            if (!insCode.All(char.IsAsciiDigit) || count < 0) return Results.BadRequest();
            var days = Rows("closingprice.csv", insCode);
            var moved = DaysMoved(DateTime.UtcNow);
            foreach (var day in days) day["dEven"] = long.Parse(Moved(day["dEven"]!.ToString(), moved));
            days.Reverse();
            if (count > 0) days = days.Take(count).ToList();
            return Results.Json(new JsonObject { ["closingPriceDaily"] = new JsonArray([.. days]) });
        });
    }

    /// <summary>
    /// Days the files' dates move forward: from their last trading day (the newest close) to today in Tehran, in whole
    /// weeks, so every date keeps its weekday (TSETMC trades Saturday to Wednesday).
    /// </summary>
    public static int DaysMoved(DateTime utcNow)
    {
        var last = File.ReadLines(Data("closingprice.csv")).Skip(1).Where(l => l.Length > 0).Max(l => Date(l.Split(',')[1]));
        return (Today(utcNow).DayNumber - last.DayNumber) / 7 * 7;
    }

    /// <summary>The Tehran date (UTC+03:30) of an instant.</summary>
    static DateOnly Today(DateTime utcNow) => DateOnly.FromDateTime(utcNow.AddHours(3.5));

    static DateOnly Date(string yyyyMMdd) => DateOnly.ParseExact(yyyyMMdd, "yyyyMMdd", CultureInfo.InvariantCulture);

    static string Moved(string yyyyMMdd, int days) => Date(yyyyMMdd).AddDays(days).ToString("yyyyMMdd", CultureInfo.InvariantCulture);

    /// <summary>The CSV's rows for one instrument as JSON objects named by the header (insCode column dropped); numbers stay numbers.</summary>
    static List<JsonNode> Rows(string file, string insCode)
    {
        var lines = File.ReadAllLines(Data(file)).Where(l => l.Length > 0).ToList();
        var head = lines[0].Split(',');
        var rows = new List<JsonNode>();
        foreach (var cells in lines.Skip(1).Select(l => l.Split(',')).Where(c => c[0] == insCode))
        {
            var row = new JsonObject();
            for (var i = 1; i < head.Length; i++) row[head[i]] = JsonValue.Create(long.Parse(cells[i]));
            rows.Add(row);
        }
        return rows;
    }
}
