/*
 * Holds constants for the market-watch source and builds its URL by appending the scope's integer
 * value.
 */
using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>ثابت‌های منبع دیدهٔ بازار آپشن بورس ایران.</summary>
public static class TsetmcVenue
{
    public const string DisplayName = "بورس ایران";
    public const string OptionMarketWatchBase = "https://cdn.tsetmc.com/api/Instrument/GetInstrumentOptionMarketWatch/";
    public const string Referer = "https://www.tsetmc.com/";
    public const string RootProperty = "instrumentOptMarketWatch";

    /// <summary>
    /// The number comes from casting the enum, so renumbering MarketWatchScope changes the
    /// requested URL. Invariant culture keeps the digits plain ASCII.
    /// </summary>
    public static string MarketWatchUrl(MarketWatchScope scope)
        => OptionMarketWatchBase + ((int)scope).ToString(CultureInfo.InvariantCulture);
}
