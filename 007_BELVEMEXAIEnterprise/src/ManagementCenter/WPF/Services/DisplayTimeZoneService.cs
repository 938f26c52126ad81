namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

using System;
using System.Collections.Generic;
using System.Globalization;


/// <summary>
/// THE single source of truth for chart/overlay TIMESTAMP display.
///
/// <para>
/// DISPLAY-ONLY. The canonical data stays UTC; only the presentation layer converts,
/// and ONLY at the render step. The current zone id is process-wide, and receivers are
/// registered WEAKLY so short-lived popup/window consumers do not leak.
/// </para>
/// </summary>
public static class DisplayTimeZoneService
{
    /// <summary>
    /// Ids are IANA names; on hosts without IANA support they resolve through the Windows-id table
    /// in FindZone.
    /// </summary>
    public const string TehranId = "Asia/Tehran";
    public const string UtcId = "UTC";
    public const string NewYorkId = "America/New_York";

    /// <summary>Receiver for a NEW timezone whose overlay data must be rebuilt + re-pushed
    /// right now (rebuild-on-change).</summary>
    public interface IReceiver
    {
        void OnDisplayTimeZoneChanged(string ianaId);
    }

    /// <summary>
    /// StateGate guards both the current id and the zone cache; ReceiverGate is separate so a
    /// broadcast never holds the state lock while calling out.
    /// </summary>
    private static readonly object StateGate = new();
    /// <summary>
    /// The default render zone before Seed or Apply runs.
    /// </summary>
    private static string _currentId = NewYorkId;
    /// <summary>
    /// Ordinal keys, so "utc" and "UTC" are cached as separate entries even though both resolve to
    /// UTC.
    /// </summary>
    private static readonly Dictionary<string, TimeZoneInfo> ZoneCache = new(StringComparer.Ordinal);

    /// <summary>
    /// Weak references let a receiver be collected without unregistering; there is no Unregister,
    /// so pruning in Apply is the only cleanup.
    /// </summary>
    private static readonly List<WeakReference<IReceiver>> Receivers = new();
    private static readonly object ReceiverGate = new();

    /// <summary>The zone id overlay/chart timestamps currently RENDER in. Display-only —
    /// never an input to any overlay computation.</summary>
    public static string CurrentId
    {
        get { lock (StateGate) { return _currentId; } }
    }

    /// <summary>The display name of <see cref="CurrentId"/>.</summary>
    public static string CurrentLabel => Label(CurrentId);

    /// <summary>Sets <see cref="CurrentId"/> from the persisted setting — SILENT, no receiver
    /// broadcast. Empty or whitespace ids are ignored.</summary>
    public static void Seed(string ianaId)
    {
        // Null, empty or whitespace leaves the current zone unchanged rather than falling back to
        // UTC.
        if (string.IsNullOrWhiteSpace(ianaId))
            return;
        lock (StateGate)
            _currentId = ianaId;
    }

    /// <summary>Changes the RENDER zone and notifies every still-live registered receiver
    /// (rebuild-on-change). Dead registry entries are pruned on every broadcast; the alive
    /// set is collected under the receiver lock and notified outside it.
    /// <para>
    /// A no-op when <paramref name="ianaId"/> is empty or equals <see cref="CurrentId"/>
    /// already — re-applying the same value does not broadcast.
    /// </para>
    /// </summary>
    public static void Apply(string ianaId)
    {
        if (string.IsNullOrWhiteSpace(ianaId))
            return;

        lock (StateGate)
        {
            // Ordinal comparison, so a case-only difference counts as a change and broadcasts.
            if (string.Equals(_currentId, ianaId, StringComparison.Ordinal))
                return;
            // The id is stored unvalidated; an unknown id renders as UTC through Resolve but is
            // still reported to receivers as given.
            _currentId = ianaId;
        }

        List<IReceiver> alive;
        lock (ReceiverGate)
        {
            // Strong references are taken here so no receiver can be collected between pruning and
            // notification.
            alive = new List<IReceiver>(Receivers.Count);
            // Pruning and collecting happen in one pass: live entries are kept and copied, dead
            // ones return true and are removed.
            Receivers.RemoveAll(wr =>
            {
                if (wr.TryGetTarget(out var r))
                {
                    alive.Add(r);
                    return false;
                }
                return true;
            });
        }

        // Receivers run outside both locks, so one may call Register, Apply or Resolve without
        // deadlocking; a receiver that throws stops the rest from being notified.
        foreach (var r in alive)
            r.OnDisplayTimeZoneChanged(ianaId);
    }

    /// <summary>Resolves <paramref name="ianaId"/> (or <see cref="CurrentId"/> when null) to a
    /// <see cref="TimeZoneInfo"/>. <see cref="TimeZoneInfo.Utc"/> is returned for the
    /// <c>"UTC"</c> id and as the fallback for an unresolvable id. Results are cached per id.
    /// </summary>
    public static TimeZoneInfo Resolve(string? ianaId = null)
    {
        // CurrentId is read under its own lock before the cache lock is re-entered; Monitor locks
        // are reentrant, so this is fine either way.
        var id = ianaId ?? CurrentId;
        lock (StateGate)
        {
            if (ZoneCache.TryGetValue(id, out var cached))
                return cached;

            // A failed lookup is cached as UTC, so a zone that later becomes resolvable is not
            // retried for the life of the process.
            var resolved = FindZone(id);
            ZoneCache[id] = resolved;
            return resolved;
        }
    }

    private static TimeZoneInfo FindZone(string id)
    {
        // UTC is matched case-insensitively here, unlike the ordinal cache and the Label and Abbr
        // tables.
        if (string.Equals(id, UtcId, StringComparison.OrdinalIgnoreCase))
            return TimeZoneInfo.Utc;
        try
        {
            // Accepts whatever id form the host supports; the catch covers both not-found and
            // invalid-id exceptions.
            return TimeZoneInfo.FindSystemTimeZoneById(id);
        }
        catch
        {
            // Fall back to the Windows zone id for the supported IANA ids.
            var windowsId = id switch
            {
                NewYorkId => "Eastern Standard Time",
                TehranId => "Iran Standard Time",
                "Europe/London" => "GMT Standard Time",
                "Asia/Tokyo" => "Tokyo Standard Time",
                "Australia/Sydney" => "AUS Eastern Standard Time",
                "Asia/Dubai" => "Arabian Standard Time",
                "Asia/Hong_Kong" => "China Standard Time",
                "Asia/Singapore" => "Singapore Standard Time",
                "Europe/Berlin" => "W. Europe Standard Time",
                _ => null,
            };
            // Ids outside this table, or whose Windows id is also missing, drop to UTC without any
            // error.
            if (windowsId is not null)
            {
                try { return TimeZoneInfo.FindSystemTimeZoneById(windowsId); }
                catch { }
            }
            // Unresolvable ids render as UTC rather than throwing, so a bad persisted setting
            // cannot break chart drawing.
            return TimeZoneInfo.Utc;
        }
    }

    /// <summary>The Persian display name for a zone id; unknown ids are returned unchanged.
    /// Display strings are NOT identifiers and never key any cache.</summary>
    public static string Label(string? ianaId = null)
    {
        // Null means the current zone; an empty string is not treated as null and is returned as
        // an empty label.
        var id = ianaId ?? CurrentId;
        return id switch
        {
            TehranId => "تهران",
            UtcId => UtcId,
            NewYorkId => "نیویورک",
            "Europe/London" => "لندن",
            "Asia/Tokyo" => "توکیو",
            "Australia/Sydney" => "سیدنی",
            "Asia/Dubai" => "دوبی",
            "Asia/Hong_Kong" => "هنگ‌کنگ",
            "Asia/Singapore" => "سنگاپور",
            "Europe/Berlin" => "فرانکفورت",
            _ => id,
        };
    }

    /// <summary>The short (Latin) abbreviation for a zone id; unknown ids are returned
    /// unchanged.</summary>
    public static string Abbr(string? ianaId = null)
    {
        // Same fallback rule as Label: unknown ids are echoed back, so the abbreviation may be a
        // full IANA id.
        var id = ianaId ?? CurrentId;
        return id switch
        {
            TehranId => "Tehran",
            UtcId => UtcId,
            NewYorkId => "NY",
            "Europe/London" => "London",
            "Asia/Tokyo" => "Tokyo",
            "Australia/Sydney" => "Sydney",
            "Asia/Dubai" => "Dubai",
            "Asia/Hong_Kong" => "HK",
            "Asia/Singapore" => "SGT",
            "Europe/Berlin" => "Frankfurt",
            _ => id,
        };
    }

    /// <summary>Converts a <see cref="DateTimeOffset"/> to the current display zone
    /// (<paramref name="ianaId"/> overrides the zone).</summary>
    public static DateTimeOffset ToDisplay(DateTimeOffset utc, string? ianaId = null)
        => TimeZoneInfo.ConvertTime(utc.ToUniversalTime(), Resolve(ianaId));

    /// <summary>Formats <paramref name="utc"/> through <see cref="ToDisplay"/> with the CURRENT
    /// zone (optionally overridden) in <see cref="CultureInfo.InvariantCulture"/>.</summary>
    public static string Format(DateTimeOffset utc, string format, string? ianaId = null)
        => ToDisplay(utc, ianaId).ToString(format, CultureInfo.InvariantCulture);

    /// <summary>Formats a <see cref="DateTime"/> through the current display zone.
    /// A non-<see cref="DateTimeKind.Utc"/> <paramref name="utc"/> is treated as UTC.</summary>
    public static string Format(DateTime utc, string format, string? ianaId = null)
        => Format(new DateTimeOffset(
            utc.Kind == DateTimeKind.Utc ? utc : DateTime.SpecifyKind(utc, DateTimeKind.Utc),
            TimeSpan.Zero), format, ianaId);

    /// <summary>Registers <paramref name="receiver"/> for rebuild-on-change broadcasts
    /// (<see cref="Apply"/>). Held WEAKLY — once collected, the registry entry is dropped at
    /// the next broadcast.
    /// </summary>
    public static void Register(IReceiver receiver)
    {
        // Registering the same receiver twice adds two entries, and it will then be notified twice
        // per Apply.
        lock (ReceiverGate)
            Receivers.Add(new WeakReference<IReceiver>(receiver));
    }
}
