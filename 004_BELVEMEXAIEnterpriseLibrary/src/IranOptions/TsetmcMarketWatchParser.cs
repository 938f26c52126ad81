/*
 * Turns the text of one market-watch answer into a snapshot of call/put pairs, or into a failure.
 * Parse checks the document as a whole, then hands each row to ReadRow. ReadRow reads every field
 * through Text and Number, which go through Field. A field that is absent or of the wrong kind
 * raises RowFault, and Parse catches it per row, so one bad row never stops the rest. A row that
 * reads but holds impossible values comes back as a problem instead of an exception, and Parse
 * adds the duplicate check on top.
 */
using System.Globalization;
using System.Text.Json;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>A row refused for its shape: where it stood, why, and the wire field at fault (null for a row that is no object).</summary>
public sealed record TsetmcRefusedRow(int Index, TsetmcParseFailure Failure, string? Field);

/// <summary>The parse of one market-watch answer: a snapshot, or the failure that prevented one.</summary>
public sealed record TsetmcMarketWatchParseResult
{
    public TsetmcOptionSnapshot? Snapshot { get; init; }
    public TsetmcParseFailure? Failure { get; init; }
    /// <summary>Rows left out for a missing or wrongly-typed field; they are never filled in.</summary>
    public IReadOnlyList<TsetmcRefusedRow> Refused { get; init; } = [];
    public bool IsSuccess => Snapshot is not null && Failure is null;
}

/// <summary>
/// Reads TSETMC's option market watch (<c>{"instrumentOptMarketWatch":[...]}</c>, one row per call/put
/// pair; side fields end in <c>_C</c>/<c>_P</c>, the underlying's in <c>_UA</c>).
/// </summary>
/// <remarks>
/// A whole-document fault fails the parse. A row lacking a field it needs, or carrying it in another JSON
/// kind, is refused (listed in <see cref="TsetmcMarketWatchParseResult.Refused"/>); when no row is left
/// standing that way, the first refusal fails the parse. A row that reads but holds impossible values is
/// skipped with its <see cref="TsetmcRowProblem"/> in <see cref="TsetmcOptionSnapshot.Skipped"/>.
/// </remarks>
public static class TsetmcMarketWatchParser
{
    public static TsetmcMarketWatchParseResult Parse(string text, DateTime receivedAtUtc)
    {
        // Blank text gets the same NotJson failure as text that does not parse, so callers see a
        // single failure for both cases.
        if (string.IsNullOrWhiteSpace(text)) return new() { Failure = TsetmcParseFailure.NotJson };
        JsonDocument doc;
        try { doc = JsonDocument.Parse(text); }
        catch (JsonException) { return new() { Failure = TsetmcParseFailure.NotJson }; }

        // The document is disposed on every return below, including the failure returns.
        using (doc)
        {
            if (doc.RootElement.ValueKind != JsonValueKind.Object
                || !doc.RootElement.TryGetProperty(TsetmcVenue.RootProperty, out var rows)
                || rows.ValueKind != JsonValueKind.Array)
                return new() { Failure = TsetmcParseFailure.MissingRoot };
            // An empty array is a failure here, not a snapshot with no pairs.
            if (rows.GetArrayLength() == 0) return new() { Failure = TsetmcParseFailure.EmptyMarketWatch };

            var pairs = new List<TsetmcOptionPair>();
            var skipped = new List<TsetmcSkippedRow>();
            var refused = new List<TsetmcRefusedRow>();
            // Only rows that passed ReadRow are added, keyed by call code. The first good row with
            // a code is kept, and later ones are skipped. A refused or skipped row never blocks a
            // later valid row with the same code.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // Counts every array element, whether it is refused, skipped or kept, so Index in both
            // lists is the row's position in the original array.
            var index = 0;
            foreach (var row in rows.EnumerateArray())
            {
                try
                {
                    var (pair, problem) = ReadRow(row);
                    // ReadRow returns a pair exactly when its problem is null, so the
                    // null-forgiving pair here is set.
                    if (problem is null && !seen.Add(pair!.CallSymbol)) problem = TsetmcRowProblem.DuplicateContract;
                    if (problem is { } p) skipped.Add(new(index, p));
                    else pairs.Add(pair!);
                }
                catch (RowFault f)
                {
                    refused.Add(new(index, f.Failure, f.Field));
                }
                index++;
            }

            // Refusals fail the whole parse only when nothing reached either list. For example,
            // three rows that all lack strikePrice give Failure MissingField with all three
            // refusals listed. Because the array is not empty and every element lands in one of
            // the three lists, refused[0] exists at this point. One skipped row is enough to
            // return a snapshot, even one with no pairs.
            if (pairs.Count == 0 && skipped.Count == 0)
                return new() { Failure = refused[0].Failure, Refused = refused };

            // A successful snapshot still carries any refusals, for callers that want to report
            // them.
            return new()
            {
                Snapshot = new() { ObservedAtUtc = receivedAtUtc, Pairs = pairs, Skipped = skipped },
                Refused = refused,
            };
        }
    }

    /// <summary>
    /// All fields are read before any value is checked, so a row that lacks a field is refused even
    /// if it would also fail a check. The order of the checks decides which single problem a row
    /// reports.
    /// </summary>
    private static (TsetmcOptionPair? Pair, TsetmcRowProblem? Problem) ReadRow(JsonElement row)
    {
        if (row.ValueKind != JsonValueKind.Object) throw new RowFault(TsetmcParseFailure.RowNotObject, null);

        var ua = Text(row, "uaInsCode");
        var name = Text(row, "lval30_UA");
        var callCode = Text(row, "insCode_C");
        var putCode = Text(row, "insCode_P");
        var begin = Text(row, "beginDate");
        var end = Text(row, "endDate");
        var strike = Number(row, "strikePrice");
        var size = Number(row, "contractSize");
        // contractSize must be a JSON integer in Int32 range. A value such as 1000.5 reads as a
        // decimal but fails TryGetInt32, so the row is refused and the later (int) cast drops no
        // fraction.
        if (size is not null && !row.GetProperty("contractSize").TryGetInt32(out _))
            throw new RowFault(TsetmcParseFailure.WrongFieldKind, "contractSize");
        var call = Quote(row, isCall: true);
        var put = Quote(row, isCall: false);
        // The underlying's prices are optional, and a missing or null price reads as 0.
        var uaLast = Number(row, "pDrCotVal_UA", required: false) ?? 0m;
        var uaClose = Number(row, "pClosing_UA", required: false) ?? 0m;
        var uaYesterday = Number(row, "priceYesterday_UA", required: false) ?? 0m;
        // remainedDay is read leniently: any value that is not an Int32 number becomes 0 instead
        // of refusing the row.
        var days = row.TryGetProperty("remainedDay", out var d) && d.ValueKind == JsonValueKind.Number && d.TryGetInt32(out var n) ? n : 0;

        if (strike <= 0m) return (null, TsetmcRowProblem.NonPositiveStrike);
        if (size <= 0m) return (null, TsetmcRowProblem.NonPositiveContractSize);
        // Both dates must parse before their order is compared.
        if (!TryDate(begin, out var beginDate) || !TryDate(end, out var expiry)) return (null, TsetmcRowProblem.BadDate);
        if (expiry <= beginDate) return (null, TsetmcRowProblem.ExpiryNotAfterBegin);
        if (callCode == putCode) return (null, TsetmcRowProblem.SameCallAndPutCode);
        // Codes must be all ASCII digits. A blank code or a code like "12a" skips the row.
        if (!Digits(ua) || !Digits(callCode) || !Digits(putCode)) return (null, TsetmcRowProblem.BadInsCode);
        if (uaLast < 0m || uaClose < 0m || uaYesterday < 0m || Negative(call) || Negative(put))
            return (null, TsetmcRowProblem.NegativeNumber);

        return (new TsetmcOptionPair
        {
            UnderlyingInsCode = ua,
            UnderlyingName = TsetmcText.Normalize(name),
            Strike = strike!.Value,
            ContractSize = (int)size!.Value,
            BeginDate = beginDate,
            ExpiryDate = expiry,
            SourceRemainingDays = days,
            UnderlyingLastPrice = uaLast,
            UnderlyingClosingPrice = uaClose,
            UnderlyingYesterdayPrice = uaYesterday,
            Call = call,
            Put = put,
        }, null);
    }

    /// <summary>
    /// Builds field names from the suffix, e.g. "pMeDem_C" for the call's best bid. Every price and
    /// quantity is required; only the ticker may be missing.
    /// </summary>
    private static TsetmcOptionQuote Quote(JsonElement row, bool isCall)
    {
        var s = isCall ? "_C" : "_P";
        return new TsetmcOptionQuote
        {
            IsCall = isCall,
            InsCode = Text(row, "insCode" + s)!,
            Ticker = TsetmcText.Normalize(Text(row, "lVal18AFC" + s, required: false)),
            BestBid = Number(row, "pMeDem" + s)!.Value,
            BestBidQuantity = Number(row, "qTitMeDem" + s)!.Value,
            BestAsk = Number(row, "pMeOf" + s)!.Value,
            BestAskQuantity = Number(row, "qTitMeOf" + s)!.Value,
            LastPrice = Number(row, "pDrCotVal" + s)!.Value,
            ClosingPrice = Number(row, "pClosing" + s)!.Value,
            YesterdayPrice = Number(row, "priceYesterday" + s)!.Value,
            Volume = Number(row, "qTotTran5J" + s)!.Value,
            TradeCount = Number(row, "zTotTran" + s)!.Value,
            OpenInterest = Number(row, "oP" + s)!.Value,
        };
    }

    private static bool Negative(TsetmcOptionQuote q) =>
        q.BestBid < 0m || q.BestBidQuantity < 0m || q.BestAsk < 0m || q.BestAskQuantity < 0m || q.LastPrice < 0m
        || q.ClosingPrice < 0m || q.YesterdayPrice < 0m || q.Volume < 0m || q.TradeCount < 0m || q.OpenInterest < 0m;

    /// <summary>A present field's element; absent or null is a missing field when required, else null.</summary>
    private static JsonElement? Field(JsonElement row, string field, bool required)
    {
        // A JSON null counts as absent, so it is treated the same as a missing property.
        if (row.TryGetProperty(field, out var e) && e.ValueKind != JsonValueKind.Null) return e;
        return required ? throw new RowFault(TsetmcParseFailure.MissingField, field) : null;
    }

    private static string? Text(JsonElement row, string field, bool required = true) => Field(row, field, required) switch
    {
        null => null,
        { ValueKind: JsonValueKind.String } e => e.GetString(),
        _ => throw new RowFault(TsetmcParseFailure.WrongFieldKind, field),
    };

    /// <summary>
    /// Only JSON numbers that fit a decimal are accepted. A quoted "123", or a number beyond
    /// decimal range, is WrongFieldKind.
    /// </summary>
    private static decimal? Number(JsonElement row, string field, bool required = true) => Field(row, field, required) switch
    {
        null => null,
        { ValueKind: JsonValueKind.Number } e when e.TryGetDecimal(out var v) => v,
        _ => throw new RowFault(TsetmcParseFailure.WrongFieldKind, field),
    };

    /// <summary>
    /// Accepts only eight digits as year, month, day, with surrounding whitespace trimmed. A null
    /// date fails.
    /// </summary>
    private static bool TryDate(string? text, out DateOnly date) =>
        DateOnly.TryParseExact(text?.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    private static bool Digits(string? code) => !string.IsNullOrWhiteSpace(code) && code.All(char.IsAsciiDigit);

    /// <summary>
    /// Carries the failure and the field name out of the nested reads up to Parse's per-row catch.
    /// </summary>
    private sealed class RowFault(TsetmcParseFailure failure, string? field) : Exception
    {
        public TsetmcParseFailure Failure { get; } = failure;
        public string? Field { get; } = field;
    }
}
