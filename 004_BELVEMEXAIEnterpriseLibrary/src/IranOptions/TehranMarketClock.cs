using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Tehran market time.
///
/// TSETMC's board is traded in <b>Iran Standard Time</b> — UTC+3:30, with no daylight
/// saving, so converting is fixed arithmetic rather than a time-zone lookup.
/// </summary>
public static class TehranMarketClock
{
    /// <summary>Iran Standard Time: UTC+3:30, all year.</summary>
    public static readonly TimeSpan UtcOffset = new(3, 30, 0);

    /// <summary>When the session opens: 09:00 Tehran.</summary>
    public static readonly TimeOnly SessionOpen = new(9, 0);

    /// <summary>When the session closes: 12:30 Tehran.</summary>
    public static readonly TimeOnly SessionClose = new(12, 30);

    /// <summary>
    /// The Tehran wall-clock time for a UTC instant, returned as an unspecified-kind value.
    /// </summary>
    public static DateTime ToTehran(DateTime utc) =>
        DateTime.SpecifyKind(AsUtc(utc).Add(UtcOffset), DateTimeKind.Unspecified);

    /// <summary>
    /// The UTC instant at which a <b>Tehran</b> wall clock reads the given time on the given
    /// date. This is the inverse of <see cref="ToTehran"/>.
    /// </summary>
    public static DateTime ToUtc(DateOnly tehranDate, TimeOnly tehranTime) =>
        DateTime.SpecifyKind(tehranDate.ToDateTime(tehranTime) - UtcOffset, DateTimeKind.Utc);

    /// <summary>
    /// Whether a Tehran date falls on a trading day.
    ///
    /// The trading week runs Saturday to Wednesday; Thursday and Friday are closed.
    /// </summary>
    /// <remarks>Public holidays are not modelled.</remarks>
    public static bool IsTradingDay(DateOnly tehranDate) =>
        tehranDate.DayOfWeek is not (DayOfWeek.Thursday or DayOfWeek.Friday);

    /// <summary>The UTC instant the given Tehran day's session opens.</summary>
    public static DateTime SessionOpenUtc(DateOnly tehranDate) =>
        ToUtc(tehranDate, SessionOpen);

    /// <summary>The UTC instant the given Tehran trading day's session closes.</summary>
    public static DateTime SessionCloseUtc(DateOnly tehranDate) =>
        ToUtc(tehranDate, SessionClose);

    /// <summary>
    /// Whether a UTC instant falls inside a Tehran trading day's session.
    /// The window is half-open: the opening instant is inside, the closing instant is not.
    /// </summary>
    public static bool IsSessionOpen(DateTime utc)
    {
        // Normalising once up front makes the Tehran date and both session bounds come from the
        // same UTC instant, so an unspecified-kind input is read as UTC throughout.
        var instant = AsUtc(utc);
        // The date is taken after shifting to Tehran: 22:00 UTC on a Tuesday is already 01:30
        // Wednesday in Tehran, so Wednesday's session is the one tested.
        var tehranDate = DateOnly.FromDateTime(ToTehran(instant));

        // A Thursday or Friday returns false before any time comparison, whatever the hour.
        return IsTradingDay(tehranDate)
            && instant >= SessionOpenUtc(tehranDate)
            && instant < SessionCloseUtc(tehranDate);
    }

    /// <summary>
    /// The instant a contract whose last listed day is <paramref name="endDate"/> expires:
    /// the close of that day's session, in UTC.
    /// </summary>
    public static DateTime ExpiryUtc(DateOnly endDate) => SessionCloseUtc(endDate);

    /// <summary>
    /// Calendar days remaining between a Tehran date and the current instant.
    ///
    /// The subtraction runs on day numbers, with the current instant first taken to its
    /// Tehran date, so the time of day does not affect the count.
    /// </summary>
    public static int CalendarDaysLeft(DateOnly endDate, DateTime nowUtc) =>
        endDate.DayNumber - DateOnly.FromDateTime(ToTehran(nowUtc)).DayNumber;

    /// <summary>
    /// An unspecified kind is taken as already being UTC, because ToTehran returns unspecified
    /// values and callers may pass such instants on; only a Local kind is refused.
    /// </summary>
    private static DateTime AsUtc(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Unspecified => DateTime.SpecifyKind(value, DateTimeKind.Utc),
        _ => throw new ArgumentException("Pass a UTC instant, not a local time.", nameof(value)),
    };
}
