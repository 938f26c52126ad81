namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// ICT kill zone window boundaries in UTC minutes since midnight (0–1439). All values
/// are user-configurable via <c>BacktestParameters.KillZoneWindows</c>; defaults match
/// standard ICT definitions. Treat the boundaries as inclusive-start, exclusive-end.
/// </summary>
public sealed class KillZoneWindows
{
    public int LondonStartMinutes  { get; init; } = 2 * 60;          // 02:00 UTC
    public int LondonEndMinutes    { get; init; } = 5 * 60;          // 05:00 UTC
    public int NewYorkStartMinutes { get; init; } = 7 * 60;          // 07:00 UTC
    public int NewYorkEndMinutes   { get; init; } = 11 * 60;         // 11:00 UTC
    public int AsiaStartMinutes    { get; init; } = 19 * 60;         // 19:00 UTC
    public int AsiaEndMinutes      { get; init; } = 21 * 60;         // 21:00 UTC
    public int NewYorkPmStartMinutes { get; init; } = 13 * 60;       // 13:00 UTC
    public int NewYorkPmEndMinutes   { get; init; } = 16 * 60;       // 16:00 UTC

    public static KillZoneWindows Default => new();

    /// <summary>
    /// Returns true if <paramref name="minuteOfDay"/> (0–1439) falls inside [start, end).
    /// Handles windows that wrap past midnight by treating the day as a circle.
    /// </summary>
    public static bool InWindow(int startMinutes, int endMinutes, int minuteOfDay)
    {
        // Normalizes all three inputs onto the 0–1439 circle so negative or oversized values still
        // compare correctly, e.g. -60 becomes 1380 and 1500 becomes 60.
        startMinutes = ((startMinutes % 1440) + 1440) % 1440;
        endMinutes = ((endMinutes % 1440) + 1440) % 1440;
        minuteOfDay = ((minuteOfDay % 1440) + 1440) % 1440;

        // Equal start and end means an empty window, never a full day, so a zone configured as
        // 00:00–00:00 matches nothing.
        if (startMinutes == endMinutes)
            return false;

        // When start is after end the window wraps midnight, e.g. start 1320 and end 120 cover
        // 22:00–02:00, so membership is "after start OR before end".
        return startMinutes < endMinutes
            ? minuteOfDay >= startMinutes && minuteOfDay < endMinutes
            : minuteOfDay >= startMinutes || minuteOfDay < endMinutes;
    }

    /// <summary>
    /// Parse "HH:mm" string into UTC minutes since midnight. Returns fallback on parse failure
    /// (NaN-safe UI input).
    /// </summary>
    public static int ParseHmm(string? hhmm, int fallbackMinutes)
    {
        if (string.IsNullOrWhiteSpace(hhmm))
            return fallbackMinutes;

        // Only an exact two-part "H:m" form is accepted; extra colons, seconds or out-of-range
        // hours and minutes fall back instead of throwing.
        var parts = hhmm.Trim().Split(':');
        if (parts.Length == 2
            && int.TryParse(parts[0], out var h)
            && int.TryParse(parts[1], out var m)
            && h is >= 0 and <= 23
            && m is >= 0 and <= 59)
        {
            // For example "07:30" yields 450.
            return h * 60 + m;
        }

        return fallbackMinutes;
    }

    public static string ToHmm(int minutesOfDay)
    {
        // Wraps the input into one day first, so 1500 renders as "01:00" and -30 as "23:30".
        minutesOfDay = ((minutesOfDay % 1440) + 1440) % 1440;
        return $"{minutesOfDay / 60:D2}:{minutesOfDay % 60:D2}";
    }
}
