using System;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

namespace BELVEMEX.AI.Lens.Main;

/// <summary>
/// نمایش زمان و کیل‌زون در هدر: همه‌ی زمان‌ها به وقت تهران (کیل‌زون‌ها بر پایه‌ی وقت نیویورک با DST).
/// </summary>
internal static class LensStatus
{
    /// <summary>The trader's own zone: the status bar reads in the trader's clock, whatever zone the OS reports.</summary>
    public const string TehranId = "Asia/Tehran";

    public static string TehranClock(DateTime utc)
    {
        return Tehran(utc).ToString("HH:mm:ss");
    }

    /// <summary>
    /// Inside/outside a kill zone, from the chosen windows read on New York local time - the
    /// DST-correct anchor - with the end or the next session shown in Tehran time.
    /// Times are counted in whole minutes.
    /// </summary>
    public static (bool Inside, string Label) KillZone(DateTime utc, KillZoneWindows? windows = null)
    {
        var settings = windows ?? KillZoneWindows.Default;
        var newYork = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc),
            BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.DisplayTimeZoneService.Resolve("America/New_York"));
        // Minute of the New York day, 0..1439, the same unit the window settings use.
        var minute = (newYork.Hour * 60) + newYork.Minute;
        // The UTC time is truncated to the whole minute so the end or next-start times match the
        // minute-based window arithmetic.
        var utcMinute = new DateTime(utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute, 0, DateTimeKind.Utc);

        // The first zone that matches wins, so the order of the array decides overlaps.
        foreach (var (name, start, end) in Zones)
        {
            if (KillZoneWindows.InWindow(start(settings), end(settings), minute))
            {
                var tehran = Tehran(utcMinute.AddMinutes(MinutesUntil(minute, end(settings))));
                return (true, $"کیل‌زون {name} تا {tehran:HH:mm}");
            }
        }

        // Zones whose start equals their end are skipped when picking the next session. If every
        // zone is skipped, DefaultIfEmpty gives MinBy the default tuple, Name is null, and the plain
        // "outside" label is shown.
        var next = Zones.Where(zone => zone.Start(settings) != zone.End(settings))
            .Select(zone => (zone.Name, UntilStart: MinutesUntil(minute, zone.Start(settings))))
            .DefaultIfEmpty()
            .MinBy(zone => zone.UntilStart);
        return next.Name is null
            ? (false, "بیرون از کیل‌زون")
            : (false, $"بیرون از کیل‌زون · بعدی {next.Name} ساعت {Tehran(utcMinute.AddMinutes(next.UntilStart)):HH:mm}");
    }

    public static string ConnectionText(ConnectionState state) => state switch
    {
        ConnectionState.Connected => "متصل به سرور",
        ConnectionState.Lost => "اتصال به سرور برقرار نیست",
        _ => "در حال اتصال به سرور...",
    };

    /// <summary>
    /// Shortest forward distance in minutes on a 24-hour dial, in 1..1440. A target equal to the
    /// current minute counts as a full day away, never zero. For example, from 1430 to 60 gives 70.
    /// </summary>
    private static int MinutesUntil(int from, int to)
    {
        // The inner % can be negative when to < from, so 1440 is added back before the second %
        // folds the result into 0..1439.
        var delta = ((to - from) % 1440 + 1440) % 1440;
        return delta == 0 ? 1440 : delta;
    }

    private static DateTime Tehran(DateTime utc) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc),
            BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.DisplayTimeZoneService.Resolve(TehranId));

    // Fixed order = priority when zones overlap: London, then New York, then Asia.
    private static readonly (string Name, System.Func<KillZoneWindows, int> Start, System.Func<KillZoneWindows, int> End)[] Zones =
    {
        ("لندن", w => w.LondonStartMinutes, w => w.LondonEndMinutes),
        ("نیویورک صبح", w => w.NewYorkStartMinutes, w => w.NewYorkEndMinutes),
        ("نیویورک عصر", w => w.NewYorkPmStartMinutes, w => w.NewYorkPmEndMinutes),
        ("آسیا", w => w.AsiaStartMinutes, w => w.AsiaEndMinutes),
    };
}
