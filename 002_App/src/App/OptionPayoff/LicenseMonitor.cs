using BELVEMEX.AI.Licensing;

namespace App.OptionPayoff;

/// <summary>
/// Mid-session licence re-verification: one check per period, until the monitor is
/// disposed or the licence has locked.
/// </summary>
internal sealed partial class LicenseMonitor : IDisposable
{
    private readonly string _license;
    private readonly TimeProvider _time;
    private readonly CancellationTokenSource _stop;
    private long _lastGrant;

    /// <summary>
    /// Once-only: the lock message is raised one time and stays.
    /// </summary>
    private int _locked;

    /// <summary>The check cadence: once per minute.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromMinutes(1);

    /// <summary>Offline window after the last grant — 3 h.</summary>
    public static readonly TimeSpan Grace = TimeSpan.FromHours(3);

    public event Action<string>? Locked;
    public event Action<string>? StateChanged;

    /// <summary>Starts the periodic checks; they run until the monitor is disposed.</summary>
    public void Start() => RunPeriodicChecksAsync(_stop.Token);

    private async Task RunPeriodicChecksAsync(CancellationToken cancellationToken)
    {
        using PeriodicTimer timer = new(Every, _time);
        try
        {
            // The lock flag is checked before each wait, so the loop ends once the licence has
            // locked.
            while (Volatile.Read(in _locked) == 0 &&
                await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                await CheckAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void Lock(string reason)
    {
        // The exchange makes the lock one-way and raises Locked at most once, even across threads.
        if (Interlocked.Exchange(ref _locked, 1) == 0)
        {
            Locked?.Invoke(reason);
        }
    }

    public void Dispose()
    {
        // Cancelling ends the periodic wait, and the resulting cancellation is swallowed in the
        // loop.
        _stop.Cancel();
        _stop.Dispose();
    }

    /// <summary>
    /// The status codes that count as a licence refusal rather than a transport fault.
    /// </summary>
    private static readonly HashSet<string> LicenseRefusals = new(StringComparer.Ordinal)
    {
        LicenseStatusCodes.SignatureInvalid,
        LicenseStatusCodes.AuthorityKeyMismatch,
        LicenseStatusCodes.ValidityReversed,
        LicenseStatusCodes.LicenseNotYetValid,
        LicenseStatusCodes.LicenseExpired,
    };
}
