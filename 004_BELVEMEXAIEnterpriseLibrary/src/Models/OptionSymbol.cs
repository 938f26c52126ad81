using System.Globalization;
using System.Text.RegularExpressions;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// A typed, parsed option instrument identifier.
///
/// Canonical shape: <c>BASE-DDMMMYY-STRIKE-C|P[-SETTLE]</c> where
/// <c>SETTLE</c> defaults to <c>USDC</c> when omitted; the Binance-style
/// <c>BASE-YYMMDD-STRIKE-C|P[-SETTLE]</c> form defaults to <c>USDT</c>.
/// The expiry instant is pinned to <see cref="SettlementHourUtc"/> 08:00 UTC and the
/// strike/type/date are exposed already decoded, so consumers never re-split the string.
/// </summary>
public sealed record OptionSymbol
{
    // Expiry 08:00 UTC is the settlement instant.
    public const int SettlementHourUtc = 8;

    // JAN–DEC, matching the expiry field's month code.
    static readonly string[] Months =
        ["JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"];

    // e.g. 8FEB26 — day (1–2), 3-letter month, 2-digit year.
    static readonly Regex ExpiryPattern = new(@"^([0-9]{1,2})([A-Za-z]{3})([0-9]{2})$",
        RegexOptions.Compiled);

    /// <summary>Original symbol string.</summary>
    public required string Raw { get; init; }

    /// <summary>Underlying/base asset code (e.g. <c>BTC</c>, <c>ETH</c>), uppercase-trimmed.</summary>
    public required string Underlying { get; init; }

    /// <summary>Expiry instant at 08:00 UTC (<see cref="SettlementHourUtc"/>).</summary>
    public required DateTime Expiry { get; init; }

    /// <summary>Strike price.</summary>
    public required decimal Strike { get; init; }

    /// <summary>Option type: <see cref="OptionType.Call"/> or <see cref="OptionType.Put"/>.</summary>
    public required OptionType Type { get; init; }

    /// <summary>Settlement coin (<c>USDT</c>/<c>USDC</c>), uppercase.</summary>
    public required string SettleCoin { get; init; }

    /// <summary><c>true</c> when <see cref="Type"/> is a call.</summary>
    public bool IsCall => Type == OptionType.Call;

    /// <summary>
    /// Expiry as a calendar date.
    /// </summary>
    public DateOnly ExpiryDate => DateOnly.FromDateTime(Expiry);

    /// <summary>
    /// Formats a strike for display only: comma-separated, trailing zeros stripped
    /// (4000.0 → "4,000"; 3755.5 → "3,755.5").
    /// </summary>
    public static string FormatStrike(decimal strike) =>
        strike == decimal.Floor(strike)
            ? strike.ToString("#,##0", CultureInfo.InvariantCulture)
            : strike.ToString("#,##0.########", CultureInfo.InvariantCulture);

    /// <summary>
    /// Canonical short title: <c>ETH 3755 Call · 06NOV26</c> with settlement suffix omitted.
    /// </summary>
    public static string ComposeShortLabel(string underlying, decimal strike, bool isCall, DateOnly expiry) =>
        $"{underlying} {FormatStrike(strike)} {(isCall ? "Call" : "Put")} · " +
        expiry.ToString("ddMMMyy", CultureInfo.InvariantCulture);

    /// <summary>Canonical title with optional "USDT|USDC" settlement suffix.</summary>
    public static string ComposeFullLabel(string underlying, decimal strike, bool isCall, DateOnly expiry, string settleCoin)
    {
        var core = ComposeShortLabel(underlying, strike, isCall, expiry);
        // A blank settle coin drops the suffix instead of leaving a trailing separator.
        return string.IsNullOrWhiteSpace(settleCoin) ? core : core + " · " + settleCoin;
    }

    /// <summary>
    /// The labels are uppercased after composing, so "Call" shows as "CALL" and the month as "NOV".
    /// </summary>
    public string ShortLabel => ComposeShortLabel(Underlying, Strike, IsCall, ExpiryDate).ToUpperInvariant();
    public string FullLabel => ComposeFullLabel(Underlying, Strike, IsCall, ExpiryDate, SettleCoin).ToUpperInvariant();

    /// <summary>
    /// Cheap, non-throwing check: <c>true</c> when <paramref name="symbol"/> parses to a valid
    /// option identifier in the <c>BASE-DDMMMYY-STRIKE-C|P[-SETTLE]</c> grammar.
    /// </summary>
    public static bool IsOptionSymbol(string? symbol) =>
        TryParse(symbol, out _);

    /// <summary>
    /// Expiry date segment as used by option subscribe strings:
    /// <c>8APR26</c> for day-of-month &lt; 10, else <c>27FEB26</c>.
    /// Invariant culture, uppercase (<c>FEB</c>, <c>APR</c>).
    /// </summary>
    public static string ToExpDate(DateOnly expiry) =>
        expiry.ToString("dMMMyy", CultureInfo.InvariantCulture).ToUpperInvariant();

    /// <summary>
    /// Tries to parse a symbol into an <see cref="OptionSymbol"/>. Returns <c>false</c> for any
    /// malformed/invalid identifier (wrong segment count, bad expiry, non-positive strike, unknown type).
    /// </summary>
    public static bool TryParse(string? symbol, out OptionSymbol? result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(symbol)) return false;

        var parts = symbol.Split('-');
        // Four or five dash-separated segments only; a dash inside any segment shifts the rest and
        // the symbol is rejected.
        if (parts.Length < 4 || parts.Length > 5) return false;

        var underlying = parts[0].Trim().ToUpperInvariant();
        if (underlying.Length == 0) return false;

        DateTime expiry;
        string settleCoin;
        // The DDMMMYY form is tried first, so an omitted settle coin means USDC; only a six-digit
        // YYMMDD segment falls through to the USDT default.
        if (TryParseExpiry(parts[1], out expiry))
            settleCoin = parts.Length == 5
                ? parts[4].Trim().ToUpperInvariant()
                : "USDC";
        else if (TryParseBinanceExpiry(parts[1], out expiry))
            settleCoin = parts.Length == 5
                ? parts[4].Trim().ToUpperInvariant()
                : "USDT";                              // Binance YYMMDD form
        else
            return false;

        // An explicit fifth segment must still be USDT or USDC after trimming and uppercasing, so
        // "-usdc" passes and "-BUSD" fails.
        if (settleCoin != "USDT" && settleCoin != "USDC") return false;

        // NumberStyles.Number allows thousands separators and a decimal point, so "3,755.5" parses
        // to 3755.5; zero or negative strikes are rejected.
        if (!decimal.TryParse(parts[2], NumberStyles.Number, CultureInfo.InvariantCulture, out var strike) ||
            strike <= 0) return false;

        OptionType type;
        if (parts[3].Equals("C", StringComparison.OrdinalIgnoreCase))
            type = OptionType.Call;
        else if (parts[3].Equals("P", StringComparison.OrdinalIgnoreCase))
            type = OptionType.Put;
        else return false;

        result = new OptionSymbol
        {
            Raw = symbol,
            Underlying = underlying,
            Expiry = expiry,
            Strike = strike,
            Type = type,
            SettleCoin = settleCoin,
        };
        return true;
    }

    /// <summary>
    /// Parses a symbol, throwing <see cref="FormatException"/> for any invalid identifier.
    /// </summary>
    public static OptionSymbol Parse(string? symbol)
    {
        // The parsed null check keeps the returned value non-null for callers even though TryParse
        // already sets it on success.
        if (!TryParse(symbol, out var parsed) || parsed is null)
            throw new FormatException($"نماد آپشن نامعتبر: '{symbol}'. قالب موردانتظار: BASE-DDMMMYY-STRIKE-C|P[-SETTLE].");

        return parsed;
    }

    static bool TryParseExpiry(string s, out DateTime expiry)
    {
        expiry = default;
        var m = ExpiryPattern.Match(s.Trim());
        if (!m.Success) return false;

        var day = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        // The letter match is case-insensitive, so "8feb26" and "8FEB26" give the same month; a
        // three-letter code outside the table fails.
        var monthIdx = Array.IndexOf(Months, m.Groups[2].Value.ToUpperInvariant());
        if (monthIdx < 0) return false;
        var year = 2000 + int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

        try
        {
            // Two-digit years always land in 2000–2099. Impossible dates such as 31FEB26 make the
            // constructor throw, which is turned into a false result.
            expiry = new DateTime(year, monthIdx + 1, day, SettlementHourUtc, 0, 0, DateTimeKind.Utc);
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Binance-style expiry segment is <c>YYMMDD</c> (six digits, e.g. <c>260606</c>),
    /// unlike the display-friendly <c>DDMMMYY</c>. Accepts it with the same 08:00 UTC settlement
    /// anchor as <see cref="TryParseExpiry"/> so both forms parse to the identical instant.
    /// </summary>
    static bool TryParseBinanceExpiry(string s, out DateTime expiry)
    {
        expiry = default;
        var t = s.Trim();
        if (t.Length != 6) return false;
        foreach (var ch in t) if (!char.IsAsciiDigit(ch)) return false;

        // 260606 reads as year 2026, month 06, day 06, at 08:00 UTC, the same instant as 6JUN26.
        var year = 2000 + int.Parse(t.Substring(0, 2), CultureInfo.InvariantCulture);
        var month = int.Parse(t.Substring(2, 2), CultureInfo.InvariantCulture);
        var day = int.Parse(t.Substring(4, 2), CultureInfo.InvariantCulture);
        // The month is checked here, but the day is left to the DateTime constructor, so 260231 is
        // rejected by the catch below.
        if (month < 1 || month > 12) return false;

        try
        {
            expiry = new DateTime(year, month, day, SettlementHourUtc, 0, 0, DateTimeKind.Utc);
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
        return true;
    }
}
