namespace App.OptionPayoff;

/// <summary>
/// The signature seal of the running executable, verified once in the background.
/// It only applies where the assembly has no location on disk (a single-file build).
/// </summary>
internal static class SealGuard
{
    private static Task<ChainHealth>? _seal;

    /// <summary>Starts the background verification of the process executable, if not yet started.</summary>
    public static void EnsureSealStarted()
    {
        // Read-then-write is not atomic, so two callers may each start a verification. The later
        // task is the one kept.
        if (Volatile.Read(in _seal) is null)
        {
            Volatile.Write(ref _seal, Task.Run(() =>
                Environment.ProcessPath is { } path ? SignatureVerifier.VerifyFile(path) : ChainHealth.Broken));
        }
    }

    /// <summary>
    /// <c>true</c> while the verification runs or once it has succeeded. An unknown
    /// outcome is discarded so the verification can start again.
    /// </summary>
    public static bool IsSealed()
    {
        // A build with an on-disk assembly location never counts as sealed.
        if (!string.IsNullOrEmpty(typeof(SealGuard).Assembly.Location))
        {
            return false;
        }

        Task<ChainHealth>? seal = Volatile.Read(in _seal);
        if (seal is null)
        {
            return false;
        }

        // A verification still running counts as sealed, so startup is not refused while it runs.
        if (!seal.IsCompleted)
        {
            return true;
        }

        if (seal.IsCompletedSuccessfully && seal.Result == ChainHealth.Sealed)
        {
            return true;
        }

        // Only an Unknown outcome is cleared. The exchange drops only this task, leaving any newer
        // one in place, so verification can be retried.
        if (seal.IsCompletedSuccessfully && seal.Result == ChainHealth.Unknown)
        {
            Interlocked.CompareExchange(ref _seal, null, seal);
        }

        // After a clear this starts a retry. Otherwise a task is still stored and nothing new
        // starts, so a Broken or faulted result stays.
        EnsureSealStarted();
        return false;
    }
}
