/*
 * Writes option contracts as "underlyingDigits-yyyyMMdd-strike-C/P", parses that text back, and
 * maps a contract onto the ladder's OptionSymbol model. Compose checks and formats the parts, and
 * both Symbol and ToLadderSymbol go through it. TryParse first matches Shape, then checks that the
 * date is real and the strike is positive.
 */
using BELVEMEX.AI.Enterprise.Library.Models;

using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

public sealed record TsetmcOptionSymbol( string UnderlyingInsCode,DateOnly Expiry,decimal Strike,bool IsCall ) {
    /// <summary>
    /// Shape allows 1–25 underlying digits, exactly 8 date digits, a strike of up to 15 integer
    /// digits with an optional 1–8 digit fraction, and a final C or P.
    /// </summary>
    private static readonly Regex Shape = new("^(?<ua>[0-9]{1,25})-(?<d>[0-9]{8})-(?<k>[0-9]{1,15}(\\.[0-9]{1,8})?)-(?<t>[CP])$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Throws through Compose if the record holds a non-digit underlying or a non-positive strike.
    /// </summary>
    public string Symbol => Compose( UnderlyingInsCode,Expiry,Strike,IsCall );

    public static string Compose( string underlyingInsCode,DateOnly expiry,decimal strike,bool isCall ) {
        if (string.IsNullOrWhiteSpace( underlyingInsCode ) || !underlyingInsCode.All( char.IsAsciiDigit ))
            throw new ArgumentException( "The underlying insCode is a string of digits.",nameof( underlyingInsCode ) );
        if (strike <= 0) throw new ArgumentOutOfRangeException( nameof( strike ),strike,"Strike must be positive." );
        // The "0.########" format drops trailing zeros, so a strike of 1500.50 is written as
        // "1500.5".
        return string.Create( CultureInfo.InvariantCulture,
            $"{underlyingInsCode}-{expiry:yyyyMMdd}-{strike.ToString( "0.########",CultureInfo.InvariantCulture )}-{( isCall ? 'C' : 'P' )}" );
    }

    /// <summary>
    /// A blank label falls back to the insCode, and the settle coin is always IRR.
    /// </summary>
    public OptionSymbol ToLadderSymbol( string underlyingLabel ) => new( ) {
        Raw = Symbol,
        Underlying = string.IsNullOrWhiteSpace( underlyingLabel ) ? UnderlyingInsCode : underlyingLabel,
        Expiry = TehranMarketClock.ExpiryUtc( Expiry ),
        Strike = Strike,
        Type = IsCall ? OptionType.Call : OptionType.Put,
        SettleCoin = "IRR",
    };

    public static bool TryParse( string? text,out TsetmcOptionSymbol? symbol ) {
        symbol = null;
        if (string.IsNullOrEmpty( text )) return false;
        var match = Shape.Match( text );
        if (!match.Success) return false;
        // Eight digits that form no real date, such as month 13, are rejected here.
        if (!DateOnly.TryParseExact( match.Groups["d"].Value,"yyyyMMdd",CultureInfo.InvariantCulture,DateTimeStyles.None,out var expiry )) return false;
        // The regex limits the group to ASCII digits and one point.
        if (!decimal.TryParse( match.Groups["k"].Value,NumberStyles.AllowDecimalPoint,CultureInfo.InvariantCulture,out var strike )) return false;
        // A zero strike such as "0" matches the regex, and this check rejects it, as Compose does.
        if (strike <= 0) return false;
        symbol = new( match.Groups["ua"].Value,expiry,strike,match.Groups["t"].Value == "C" );
        return true;
    }
}
