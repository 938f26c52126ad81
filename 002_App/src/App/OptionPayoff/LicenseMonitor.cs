using System.IO;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Lens.Activation;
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

    private readonly Func<string, CancellationToken, Task<string?>> _check;

    /// <param name="check">Re-checks the licence: null when the server granted it again, otherwise the
    /// refusal's code or reason. A transport fault may also throw.</param>
    public LicenseMonitor(string license, Func<string, CancellationToken, Task<string?>> check, TimeProvider? time = null)
    {
        _license = license;
        _check = check;
        _time = time ?? TimeProvider.System;
        _stop = new CancellationTokenSource();
        _lastGrant = _time.GetTimestamp();
    }

    /// <summary>
    /// One check. A grant restarts the offline window; a licence refusal locks at once; anything
    /// else counts as offline and locks once the last grant is older than <see cref="Grace"/>.
    /// </summary>
    public async Task CheckAsync(CancellationToken cancellationToken)
    {
        string? reason;
        try
        {
            reason = await _check(_license, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TimeoutException or IOException or LensServerException)
        {
            reason = ex is LensServerException refused ? LensMessages.For(refused) : ex.Message;
        }

        if (reason is null)
        {
            Interlocked.Exchange(ref _lastGrant, _time.GetTimestamp());
            StateChanged?.Invoke(string.Empty);
        }
        else if (LicenseRefusals.Contains(reason) || _time.GetElapsedTime(Interlocked.Read(ref _lastGrant)) >= Grace)
        {
            Lock(reason);
        }
        else
        {
            StateChanged?.Invoke(reason);
        }
    }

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
