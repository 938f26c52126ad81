using System;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// Age verdict for a TSETMC option snapshot.
public sealed record TsetmcFreshness(
    TsetmcFreshnessState State,
    TimeSpan Age,
    bool LikelyHoliday)
{
    /// Default age limit for a snapshot.
    public static readonly TimeSpan DefaultMaxAge = TimeSpan.FromSeconds(60);

    /// Allowed local-clock offset before captured data becomes suspicious.
    public static readonly TimeSpan ClockTolerance = TimeSpan.FromSeconds(5);

    /// Total-trade-count grace period after the exchange session opens.
    public static readonly TimeSpan HolidayGrace = TimeSpan.FromMinutes(15);

    /// Compares a business-relevant timestamp with the supplied UTC instant.
    public static TsetmcFreshness Evaluate(
        TsetmcOptionSnapshot snapshot,
        DateTime nowUtc,
        TimeSpan? maxAge = null)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        return Evaluate(snapshot.ObservedAtUtc, snapshot.TotalTradeCount, nowUtc, maxAge);
    }

    /// Overload taking the raw observation time and trade count.
    public static TsetmcFreshness Evaluate(
        DateTime observedAtUtc,
        decimal totalTradeCount,
        DateTime nowUtc,
        TimeSpan? maxAge = null)
    {
        // Local kinds are rejected outright; only Utc and Unspecified pass, and Unspecified is
        // then treated as UTC below.
        if (observedAtUtc.Kind == DateTimeKind.Local || nowUtc.Kind == DateTimeKind.Local)
            throw new ArgumentException("Pass UTC instants.");

        observedAtUtc = DateTime.SpecifyKind(observedAtUtc, DateTimeKind.Utc);
        nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        var limit = maxAge ?? DefaultMaxAge;
        if (limit <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(maxAge), "The age limit must be positive.");

        var age = nowUtc - observedAtUtc;
        // Outside the session the verdict is MarketClosed with no holiday flag, whatever the age
        // or trade count.
        if (!TehranMarketClock.IsSessionOpen(nowUtc))
            return new TsetmcFreshness(TsetmcFreshnessState.MarketClosed, age, false);

        var tehranDate = DateOnly.FromDateTime(TehranMarketClock.ToTehran(nowUtc));
        var sessionOpen = TehranMarketClock.SessionOpenUtc(tehranDate);
        // A snapshot captured before today's open belongs to an earlier session, so it is Stale
        // even if younger than the limit.
        var sessionOpenObserved = observedAtUtc >= sessionOpen;
        // Holiday needs a zero count seen at least 15 minutes after the open; a zero at the open
        // itself is normal.
        var holiday = sessionOpenObserved
            && totalTradeCount == 0m
            && observedAtUtc >= sessionOpen + HolidayGrace;
        // Small negative ages from clock skew stay Live; beyond 5 seconds ahead counts as Stale.
        // With the default limit, age 61 s is Stale.
        var state = age < -ClockTolerance || age > limit || !sessionOpenObserved
            ? TsetmcFreshnessState.Stale
            : TsetmcFreshnessState.Live;
        return new TsetmcFreshness(state, age, holiday);
    }
}
