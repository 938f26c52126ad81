/*
 * Holds one process-wide swing strength and ZigZag deviation percent behind a lock, and notifies
 * registered receivers when either changes. Seed sets both values silently. Apply and
 * ApplyDeviation clamp the new value, compare it with the stored one, store it, and notify
 * receivers only when it actually changed. Receivers are held through weak references and pruned
 * on every notification.
 */
namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

/// <summary>Shared swing-strength value with mandatory per-consumer reseed.</summary>
public static class SwingStrengthService
{
    /// <summary>
    /// Strength is kept within 1 to 20 and starts at 5.
    /// </summary>
    public const int Min = 1, Max = 20, FirstRunDefault = 5;

    /// <summary>ZigZag's relative deviation, in percent. Disabled at zero by default; in use once set.</summary>
    public const decimal MaxDeviationPercent = 50m;
    /// <summary>
    /// Starts at 0, meaning deviation is off until seeded or applied.
    /// </summary>
    private static decimal _deviationPercent;

    private static readonly object StateGate = new();
    private static int _current = FirstRunDefault;
    private static readonly List<WeakReference<IReceiver>> Receivers = [];
    private static readonly object ReceiverGate = new();

    public static int Current { get { lock (StateGate) return _current; } }
    public static decimal DeviationPercent { get { lock (StateGate) return _deviationPercent; } }
    public static int Clamp(int value) => Math.Clamp(value, Min, Max);
    /// <summary>
    /// Rounds to two decimals before clamping to 0–50. With decimal's default to-even rounding,
    /// 12.345 becomes 12.34, 60 becomes 50, and -3 becomes 0.
    /// </summary>
    public static decimal ClampDeviation(decimal value) => Math.Clamp(Math.Round(value, 2), 0m, MaxDeviationPercent);

    /// <summary>
    /// Sets both values without notifying anyone. Leaving deviationPercent at its default resets
    /// deviation to 0.
    /// </summary>
    public static void Seed(int value, decimal deviationPercent = 0m)
    {
        var normalized = Clamp(value);
        var normalizedDeviation = ClampDeviation(deviationPercent);
        lock (StateGate) { _current = normalized; _deviationPercent = normalizedDeviation; }
    }

    public static bool ApplyDeviation(decimal value)
    {
        var normalized = ClampDeviation(value);
        lock (StateGate)
        {
            // Compares after clamping, so applying 60 when 50 is stored returns false and notifies
            // no one.
            if (_deviationPercent == normalized) return false;
            _deviationPercent = normalized;
        }
        // Receivers are called after StateGate is released, so they can read Current or
        // DeviationPercent without deadlock. They receive the normalized value rather than a
        // re-read.
        foreach (var receiver in AliveReceivers()) receiver.OnZigZagDeviationChanged(normalized);
        return true;
    }

    public static bool Apply(int value)
    {
        var normalized = Clamp(value);
        lock (StateGate)
        {
            if (_current == normalized) return false;
            _current = normalized;
        }
        // Same pattern as ApplyDeviation: the value is stored under the lock, then receivers are
        // notified outside it.
        foreach (var receiver in AliveReceivers()) receiver.OnSwingStrengthChanged(normalized);
        return true;
    }

    /// <summary>
    /// Takes strong references under ReceiverGate and removes collected entries in the same pass,
    /// so the list shrinks as receivers are garbage collected.
    /// </summary>
    private static List<IReceiver> AliveReceivers()
    {
        lock (ReceiverGate)
        {
            List<IReceiver> alive = new(Receivers.Count);
            Receivers.RemoveAll(reference =>
            {
                if (!reference.TryGetTarget(out var receiver)) return true;
                alive.Add(receiver);
                return false;
            });
            return alive;
        }
    }

    public static void Register(IReceiver receiver)
    {
        // Duplicates are not filtered, so a receiver registered twice is notified twice per
        // change.
        lock (ReceiverGate) Receivers.Add(new(receiver));
    }

    internal static void ResetForTests(int value = FirstRunDefault)
    {
        // Clears all receivers and resets deviation to 0 along with strength.
        lock (ReceiverGate) Receivers.Clear();
        lock (StateGate) { _current = Clamp(value); _deviationPercent = 0m; }
    }

    public interface IReceiver
    {
        void OnSwingStrengthChanged(int strength);
        /// <summary>
        /// The default implementation forwards deviation changes as a strength notification
        /// carrying the current, unchanged strength. Receivers that need the deviation value must
        /// override it.
        /// </summary>
        void OnZigZagDeviationChanged(decimal deviationPercent) => OnSwingStrengthChanged(Current);
    }
}
