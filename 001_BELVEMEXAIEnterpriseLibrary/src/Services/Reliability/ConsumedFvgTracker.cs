/*
 * Tracks which Fvg zones have been consumed, keyed by a signal's decimal FvgBottom and FvgTop
 * metadata written as text. The ForSignal methods build that key, then check or record it in one
 * shared ConcurrentDictionary. A signal lacking either decimal bound gets no key, so it never
 * counts as consumed and cannot be marked.
 */
using System.Collections.Concurrent;
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Models;
namespace BELVEMEX.AI.Enterprise.Library.Services.Reliability;
public sealed class ConsumedFvgTracker
{
/// <summary>
/// The byte values are ignored; the dictionary serves as a concurrent set of keys.
/// </summary>
private readonly ConcurrentDictionary<string, byte> _consumed = new();
public static string? BuildKey(TradingSetupSignal signal)
{
ArgumentNullException.ThrowIfNull(signal);
if (!signal.SetupMetadata.TryGetValue("FvgBottom", out var bottomObj) ||
    !signal.SetupMetadata.TryGetValue("FvgTop", out var topObj))
{
    return null;
}
if (bottomObj is not decimal bottom || topObj is not decimal top) return null;
// Full precision keeps gaps that differ past the second decimal apart, e.g. 1.234 and 1.231;
// trailing zeros are dropped so equal values share a key.
return string.Format(CultureInfo.InvariantCulture, "{0:G29}_{1:G29}", bottom, top);
}
public bool IsConsumed(string? fvgKey)
{
if (string.IsNullOrWhiteSpace(fvgKey)) return false;
return _consumed.ContainsKey(fvgKey);
}
public bool IsConsumedForSignal(TradingSetupSignal signal)
{
var key = BuildKey(signal);
return key is not null && IsConsumed(key);
}
public bool MarkConsumed(string? fvgKey)
{
if (string.IsNullOrWhiteSpace(fvgKey)) return false;
// TryAdd returns true only for the first mark of a key; repeats return false.
return _consumed.TryAdd(fvgKey, 0);
}
public bool MarkConsumedForSignal(TradingSetupSignal signal)
{
var key = BuildKey(signal);
return key is not null && MarkConsumed(key);
}
public void Clear() => _consumed.Clear();
public int Count => _consumed.Count;
}
