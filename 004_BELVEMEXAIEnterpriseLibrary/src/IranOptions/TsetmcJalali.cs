using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Jalali (Persian) date arithmetic for TSETMC's historical series.
///
/// Delegating to PersianCalendar rather than reimplementing the leap-year rule
/// is the point: the only way to get the rule wrong is to get it subtly
/// different.
/// </summary>
public static class TsetmcJalali
{
    private static readonly PersianCalendar Calendar = new();

    /// <summary>1404/07/03 — the form TSETMC itself uses.</summary>
    public static string Format(DateOnly date)
    {
        // Midnight is used so the Persian calendar reads the same civil day.
        var dt = date.ToDateTime(TimeOnly.MinValue);

        // The invariant culture keeps the digits ASCII and the separators literal regardless of
        // the current culture.
        return string.Create(
            CultureInfo.InvariantCulture,
            $"{Calendar.GetYear(dt):0000}/{Calendar.GetMonth(dt):00}/{Calendar.GetDayOfMonth(dt):00}");
    }

    /// <summary>
    /// False on anything but a well-formed Jalali date: 1404/13/01
    /// technically tokenises but does not exist, and an exception is
    /// the wrong way to report it.
    /// </summary>
    public static bool TryParse(string? text, out DateOnly date)
    {
        date = default;

        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // Only the whole string is trimmed, so spaces around a slash fail the number parse.
        var parts = text.Trim().Split('/');

        // NumberStyles.None rejects signs and whitespace, so each part must be plain digits.
        if (parts.Length != 3
            || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var year)
            || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var month)
            || !int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out var day))
        {
            return false;
        }

        try
        {
            // The calendar validates the ranges; for example, month 13, or day 31 in a 30-day
            // month, throws and is turned into false.
            date = DateOnly.FromDateTime(Calendar.ToDateTime(year, month, day, 0, 0, 0, 0));

            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
    }
}
