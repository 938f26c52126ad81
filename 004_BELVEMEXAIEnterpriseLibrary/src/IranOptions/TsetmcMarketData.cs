/*
 * Turns the BestLimits JSON for one instrument into an order-book snapshot and declares the level
 * and daily-bar records. Url builds the request address. Parse reads the "bestLimits" array, uses
 * Num to read each field of every row, and wraps the kept levels in a TsetmcOrderBook, whose
 * best-price properties read its first level.
 */
using System.Text.Json;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>One row of the order-book ladder.</summary>
public sealed record TsetmcBookLevel( int Number,int BidOrders,decimal BidQuantity,decimal BidPrice,
    decimal AskPrice,decimal AskQuantity,int AskOrders );

public sealed record TsetmcOrderBook( string InsCode,IReadOnlyList<TsetmcBookLevel> Levels,DateTime ObservedAtUtc ) {
    /// <summary>
    /// Parse sorts Levels by Number ascending, so index 0 is the lowest-numbered row. An empty
    /// ladder gives 0 for all four best values.
    /// </summary>
    public decimal BestBid => Levels.Count > 0 ? Levels[0].BidPrice : 0;
    public decimal BestAsk => Levels.Count > 0 ? Levels[0].AskPrice : 0;
    public decimal BestBidQuantity => Levels.Count > 0 ? Levels[0].BidQuantity : 0;
    public decimal BestAskQuantity => Levels.Count > 0 ? Levels[0].AskQuantity : 0;
}

public static class TsetmcBestLimits {
    public const string BaseUrl = "https://cdn.tsetmc.com/api/BestLimits/";

    public static string Url( string insCode ) => BaseUrl + Uri.EscapeDataString( insCode );

    public static TsetmcOrderBook Parse( string insCode,string json,DateTime observedAtUtc ) {
        var rows = new List<TsetmcBookLevel>( );
        try {
            using var document = JsonDocument.Parse( json );
            if (document.RootElement.ValueKind == JsonValueKind.Object &&
                document.RootElement.TryGetProperty( "bestLimits",out var list ) && list.ValueKind == JsonValueKind.Array)
                foreach (var row in list.EnumerateArray( )) {
                    if (row.ValueKind != JsonValueKind.Object) continue;
                    var level = new TsetmcBookLevel(
                        (int)Num( row,"number" ),(int)Num( row,"zOrdMeDem" ),Num( row,"qTitMeDem" ),Num( row,"pMeDem" ),
                        Num( row,"pMeOf" ),Num( row,"qTitMeOf" ),(int)Num( row,"zOrdMeOf" ) );
                    // A missing, negative or non-numeric "number" comes back from Num as 0, so
                    // such rows are dropped here.
                    if (level.Number > 0) rows.Add( level );
                }
        } catch (JsonException) {
            // Malformed JSON yields an empty ladder rather than the rows read before the error.
            rows.Clear( );
        }
        // SpecifyKind only relabels the timestamp as UTC; it does not shift the clock value.
        return new( insCode,rows.OrderBy( l => l.Number ).ToList( ),DateTime.SpecifyKind( observedAtUtc,DateTimeKind.Utc ) );
    }

    /// <summary>
    /// Returns 0 when the property is absent, is not a JSON number, does not fit a decimal or is
    /// negative, so a 0 field cannot be told apart from a missing one.
    /// </summary>
    internal static decimal Num( JsonElement row,string name ) =>
        row.TryGetProperty( name,out var value ) && value.ValueKind == JsonValueKind.Number && value.TryGetDecimal( out var v ) && v >= 0 ? v : 0;
}

public sealed record TsetmcDailyBar( DateOnly Date,decimal Open,decimal High,decimal Low,
    decimal Close,decimal Last,decimal Volume,decimal Trades,decimal Value );
