using System.Runtime.InteropServices;

namespace BELVEMEX.AI.Lens.Activation;

/// <summary>
/// Keeps Lens one copy: a second launch does not start.
/// </summary>
/// <remarks>
/// A second copy would bring a second licence connection on its own background thread, say "Connecting"
/// while the first is alive, and adopt whatever title that first one reported. One copy removes all three.
/// A mutex rather than a process scan, so it cannot be fooled by another product's own process name.
/// The kernel releases the mutex when the process dies, however it dies.
/// </remarks>
internal sealed class LensSingleInstance : IDisposable
{
    /// <summary>The name every copy of Lens agrees on. "Local\" is this user's, which is the only user.</summary>
    public const string MutexName = @"Local\BELVEMEX.AI.Lens.OneCopy";

    private readonly Mutex _mutex;

    private LensSingleInstance(Mutex mutex) => _mutex = mutex;

    /// <summary>Claims the copy, or returns null because another copy already has.</summary>
    public static LensSingleInstance? TryClaim(string name = MutexName)
    {
        // Ownership is taken only when this call creates the mutex. When it already exists,
        // initiallyOwned is ignored and this process holds nothing.
        var mutex = new Mutex(initiallyOwned: true, name, out var created);
        if (created)
        {
            return new LensSingleInstance(mutex);
        }

        // Only the handle is closed, with no release, since this process never owned the mutex.
        // The first copy keeps it.
        mutex.Dispose();
        return null;
    }

    /// <summary>
    /// Brings the copy already on screen to the front, and says whether it found one.
    /// </summary>
    /// <remarks>Matched by its title prefix, which is how a copy regains its window from the outside.
    /// ShowWindow and SetForegroundWindow, nothing sent and waited on: a wait here would stall the second
    /// launch exactly like the connection would have.</remarks>
    public static bool ShowOtherCopy(string titleStart)
    {
        var ownId = Environment.ProcessId;
        foreach (var process in System.Diagnostics.Process.GetProcesses())
        {
            // Every returned Process holds a handle of its own, so each one is disposed, the
            // matching one too.
            using (process)
            {
                try
                {
                    // Skips this process and processes without a main window, whose handle is
                    // zero.
                    if (process.Id == ownId || process.MainWindowHandle == IntPtr.Zero
                        || !process.MainWindowTitle.StartsWith(titleStart, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    ShowWindow(process.MainWindowHandle, SwRestore);
                    // Stops at the first match. The result can be false when Windows declines the
                    // focus change.
                    return SetForegroundWindow(process.MainWindowHandle);
                }
                catch (InvalidOperationException)
                {
                    // the process ended between the snapshot and this read
                }
            }
        }

        return false;
    }

    public void Dispose()
    {
        // ReleaseMutex throws unless it is called on the thread that claimed the mutex in
        // TryClaim, so dispose on that thread.
        _mutex.ReleaseMutex();
        _mutex.Dispose();
    }

    private const int SwRestore = 9; // restores a minimised window

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr window, int command);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr window);
}
