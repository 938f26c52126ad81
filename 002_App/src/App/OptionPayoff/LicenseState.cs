using App.Core;
using BELVEMEX.AI.Licensing.Desktop;

namespace App.OptionPayoff;

/// <summary>
/// Tracks one licence check for a gated surface. The check is re-run at most every
/// <see cref="Every"/>; the surface is refused only once the check has failed
/// continuously for the tracker's window, and the first success resets it.
/// </summary>
internal sealed class FailureTracker
{
    private readonly Func<bool> _check;
    private readonly TimeSpan _window;

    public FailureTracker(Func<bool> over, TimeSpan period, TimeProvider? time = null)
    {
        _check = over;
        _window = period;
        _time = time ?? TimeProvider.System;
        _gate = new();
    }

    /// <summary>Re-verify at most this often.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromSeconds(30);

    /// <summary>
    /// A jittered window, ten to twenty minutes, so that many processes do not
    /// refuse in step.
    /// </summary>
    public static TimeSpan RandomizedInterval() => TimeSpan.FromMinutes(10) + TimeSpan.FromSeconds(Random.Shared.Next(0, 600));

    /// <summary>
    /// <c>true</c> once the check has failed continuously for <see cref="_window"/>.
    /// The failure clock starts at the first failed check; a success clears it.
    /// </summary>
    public bool Evaluate()
    {
        lock (_gate)
        {
            long now = _time.GetTimestamp();

            // The first call always checks. After that, calls within 30 s reuse the last outcome.
            if (!_checkedOnce || _time.GetElapsedTime(_checkedAt, now) >= Every)
            {
                _checkedOnce = true;
                _checkedAt = now;
                if (!TryCheck(_check))
                {
                    // ??= keeps the earliest failure time, so repeated failures do not push the
                    // clock forward.
                    _failingSince ??= now;
                }
                else
                {
                    _failingSince = null;
                }
            }

            // Refuses only after continuous failure for the window. A single success in between
            // restarts the count.
            return _failingSince is { } since &&
                _time.GetElapsedTime(since, now) >= _window;
        }
    }

    /// <summary>A check that throws a cryptographic, argument or format error counts as failed.</summary>
    private static bool TryCheck(Func<bool> over)
    {
        try
        {
            return over();
        }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException
            or ArgumentException or FormatException)
        {
            return false;
        }
    }

    private readonly object _gate;
    private readonly TimeProvider _time;
    private long _checkedAt;
    private bool _checkedOnce;
    private long? _failingSince;
}

/// <summary>The three gated surfaces' predicates.</summary>
internal static class FeatureGates
{
    /// <summary><c>true</c> unless the prices check (server key and seal) has failed for its whole window.</summary>
    public static bool IsPricesBlocked() => !Prices.Evaluate();

    /// <summary><c>true</c> unless the radar check (authority and server keys) has failed for its whole window.</summary>
    public static bool IsRadarBlocked() => !Radar.Evaluate();

    /// <summary><c>true</c> unless the matrix check (seal and authority key) has failed for its whole window.</summary>
    public static bool IsMatrixBlocked() => !Matrix.Evaluate();

    /// <summary>
    /// Each tracker draws its own random window when the class is initialised.
    /// </summary>
    private static readonly FailureTracker Prices = new(
        () => ServerGuard.IsServerValid(LicenseInfo.Current) && SealGuard.IsSealed(),
        FailureTracker.RandomizedInterval());

    private static readonly FailureTracker Radar = new(
        () => AuthorityGuard.IsAuthorityValid(LicenseInfo.Current) && ServerGuard.IsServerValid(LicenseInfo.Current),
        FailureTracker.RandomizedInterval());

    private static readonly FailureTracker Matrix = new(
        () => SealGuard.IsSealed() && AuthorityGuard.IsAuthorityValid(LicenseInfo.Current),
        FailureTracker.RandomizedInterval());
}
