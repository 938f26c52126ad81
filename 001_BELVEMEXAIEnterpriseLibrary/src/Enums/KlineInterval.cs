/*
 * Defines the candle intervals as an enum whose numeric values equal the interval length in
 * minutes, plus extension methods that turn an interval into the code sent to Bybit, into a
 * TimeSpan, and into the widest time window one request can cover. GetMaxTimeRangePerRequest
 * builds on ToTimeSpan, so both switches must list every member. An int cast to KlineInterval that
 * matches no member makes either switch throw ArgumentOutOfRangeException.
 */
using System.Runtime.CompilerServices;

namespace BELVEMEX.AI.Enterprise.Library.Enums
{
    /// <summary>
    /// Time intervals for kline/candlestick data from Bybit.
    /// </summary>
    public enum KlineInterval
    {
        /// <summary>
        /// Each value is the length in minutes, e.g. FourHours = 4 × 60 = 240 and OneWeek = 7 ×
        /// 1440 = 10080; OneMonth uses a fixed 30 days (43200).
        /// </summary>
        OneMinute = 1,
        ThreeMinutes = 3,
        FiveMinutes = 5,
        TenMinutes = 10,
        FifteenMinutes = 15,
        ThirtyMinutes = 30,
        OneHour = 60,
        TwoHours = 120,
        FourHours = 240,
        SixHours = 360,
        TwelveHours = 720,
        OneDay = 1440,
        OneWeek = 10080,
        OneMonth = 43200
    }

    /// <summary>
    /// Extension methods for KlineInterval enum.
    /// </summary>
    public static class KlineIntervalExtensions
    {
        /// <summary>
        /// Gets the Bybit API representation of the interval.
        /// </summary>
        public static string ToBybitString(this KlineInterval interval)
        {
            // Intervals up to twelve hours are sent as their minute count in text; day, week and
            // month switch to the letter codes "D", "W" and "M" rather than 1440, 10080 or 43200.
            // A new enum member needs an arm here, or this throws.
            return interval switch
            {
                KlineInterval.OneMinute => "1",
                KlineInterval.ThreeMinutes => "3",
                KlineInterval.FiveMinutes => "5",
                KlineInterval.TenMinutes => "10",
                KlineInterval.FifteenMinutes => "15",
                KlineInterval.ThirtyMinutes => "30",
                KlineInterval.OneHour => "60",
                KlineInterval.TwoHours => "120",
                KlineInterval.FourHours => "240",
                KlineInterval.SixHours => "360",
                KlineInterval.TwelveHours => "720",
                KlineInterval.OneDay => "D",
                KlineInterval.OneWeek => "W",
                KlineInterval.OneMonth => "M",
                _ => throw new ArgumentOutOfRangeException(nameof(interval), interval, "Unknown interval")
            };
        }

        /// <summary>
        /// Gets the duration of the interval as TimeSpan.
        /// </summary>
        public static TimeSpan ToTimeSpan(this KlineInterval interval)
        {
            // The month arm uses a fixed 30 days, the same as the enum value, not the length of
            // any calendar month.
            return interval switch
            {
                KlineInterval.OneMinute => TimeSpan.FromMinutes(1),
                KlineInterval.ThreeMinutes => TimeSpan.FromMinutes(3),
                KlineInterval.FiveMinutes => TimeSpan.FromMinutes(5),
                KlineInterval.TenMinutes => TimeSpan.FromMinutes(10),
                KlineInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
                KlineInterval.ThirtyMinutes => TimeSpan.FromMinutes(30),
                KlineInterval.OneHour => TimeSpan.FromHours(1),
                KlineInterval.TwoHours => TimeSpan.FromHours(2),
                KlineInterval.FourHours => TimeSpan.FromHours(4),
                KlineInterval.SixHours => TimeSpan.FromHours(6),
                KlineInterval.TwelveHours => TimeSpan.FromHours(12),
                KlineInterval.OneDay => TimeSpan.FromDays(1),
                KlineInterval.OneWeek => TimeSpan.FromDays(7),
                KlineInterval.OneMonth => TimeSpan.FromDays(30),
                _ => throw new ArgumentOutOfRangeException(nameof(interval), interval, "Unknown interval")
            };
        }

        /// <summary>
        /// Maximum number of candles that can be fetched per request.
        /// </summary>
        public const int MaxCandlesPerRequest = 1000;

        /// <summary>
        /// Gets the maximum time range per request (to stay within candle limit).
        /// </summary>
        public static TimeSpan GetMaxTimeRangePerRequest(this KlineInterval interval)
        {
            // Multiplies the interval's ticks by 1000 candles. Example: FifteenMinutes gives 15 ×
            // 1000 = 15000 minutes, about 10.4 days; OneMonth gives 30000 days, still far inside
            // the long range of TimeSpan ticks.
            return TimeSpan.FromTicks(interval.ToTimeSpan().Ticks * MaxCandlesPerRequest);
        }
    }
}
