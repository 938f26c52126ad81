using System.Buffers.Binary;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// The time a license expires against: this machine's clock, as long as it has not gone back behind
/// the latest time the clock records (signed by the device anchor) or the server has vouched for.
/// </summary>
/// <remarks>
/// A record is the time as 8 big-endian bytes of Unix milliseconds, then the anchor's signature over
/// them under <see cref="DeviceSignaturePurpose.ClockRecord"/>. A missing record is a first run; a
/// record that does not verify is read as a rollback (<see cref="FileClockStore"/>), and the newest of
/// the stores is the floor, so restoring an older copy of one store does not lower it.
/// </remarks>
public sealed class TrustedClock
{
   /// <summary>How far behind the floor the clock may read before it counts as set back (server skew).</summary>
   public static readonly TimeSpan Tolerance = TimeSpan.FromMinutes(10);

   private readonly IDeviceAnchor _anchor;
   private readonly IReadOnlyList<IClockStore> _stores;
   private readonly TimeProvider _time;
   private readonly object _lock = new();
   private DateTimeOffset _floor = DateTimeOffset.MinValue;
   private bool _tampered;

   public TrustedClock(IDeviceAnchor anchor, IReadOnlyList<IClockStore> stores, TimeProvider? time = null)
   {
      _anchor = anchor;
      _stores = stores;
      _time = time ?? TimeProvider.System;
      foreach (var store in stores)
      {
         byte[]? record;
         try { record = store.Read(); }
         catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException) { record = []; }
         if (record is null)
            continue;
         if (Parse(record) is { } at) { if (at > _floor) _floor = at; }
         else _tampered = true;
      }
   }

   /// <summary>The current time, or null when the clock went back behind its last record or a record was tampered with.</summary>
   public DateTimeOffset? Now
   {
      get
      {
         var now = _time.GetUtcNow();
         lock (_lock)
            return _tampered || now + Tolerance < _floor ? null : now;
      }
   }

   /// <summary>A time the server signed (only after its grant verified): the clock may not go back behind it.</summary>
   public void ObserveServerTime(DateTimeOffset serverTime)
   {
      lock (_lock)
         if (serverTime > _floor) _floor = serverTime;
   }

   /// <summary>Writes the current time, signed, to every store; a clock that went back writes nothing.</summary>
   public void Persist()
   {
      if (Now is not { } now)
         return;
      lock (_lock)
         now = _floor = now > _floor ? now : _floor;   // never record less than the server vouched for
      var time = new byte[8];
      BinaryPrimitives.WriteInt64BigEndian(time, now.ToUnixTimeMilliseconds());
      byte[] record = [.. time, .. DeviceSignature.Sign(_anchor, DeviceSignaturePurpose.ClockRecord, time)];
      foreach (var store in _stores)
      {
         // One store that cannot be written leaves the other; the next Persist tries again.
         try { store.Write(record); }
         catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException) { }
      }
   }

   private DateTimeOffset? Parse(byte[] record)
      => record.Length == 8 + P256.SignatureLength
         && DeviceSignature.Verify(_anchor.PublicKey, DeviceSignaturePurpose.ClockRecord, record.AsSpan(0, 8), record.AsSpan(8))
         ? DateTimeOffset.FromUnixTimeMilliseconds(BinaryPrimitives.ReadInt64BigEndian(record))
         : null;
}
