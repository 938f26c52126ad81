using System.Security.Cryptography;
using System.Text;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// Normalisation of the raw hardware strings a device collects.
/// </summary>
/// <remarks>
/// <para>
/// The identity block carries four bytes per slot (<see cref="DeviceIdentity"/>), so over the
/// wire there is no string to normalise at all - only an integer to compare. The string forms
/// here are the <em>inputs</em> to that integer, kept so that the two places which promise to
/// agree - the shipped client library and the server's own reconstruction - can be compared on
/// what they derive from the same machine.
/// </para>
/// <para>
/// <b>Why a four-byte value and not the string.</b> A customer will re-key their licence when
/// they get a new SSD; they should not have to when a serial number grows a trailing character on
/// a driver change. Acceptance decision:
/// <c>docs/licensing-completion-plan.md</c> §15.2.
/// </para>
/// <para>
/// <b>Why normalise at all, and why treat "nothing reported" as failure.</b> Two reads of the
/// same disk differ in case and padding; and a value such as the "Default string"
/// <c>Win32_BaseBoard</c> returns is identical on <i>every</i> board that does not fill the
/// field, so treating it as a match would let one licence bind every such machine - the failure
/// mode documented in <c>docs/licensing-system.md</c> §13.1.
/// </para>
/// </remarks>
public static class HardwareIds
{
   /// <summary>
   /// Normalises and hashes one slot per element of <see cref="HardwareSlot"/> order.
   /// </summary>
   public static uint?[] Hash(IReadOnlyList<string?> raw)
   {
      // The input is positional: element i belongs to HardwareSlot i.
      if (raw.Count != DeviceIdentity.SlotCount)
         throw new ArgumentException($"exactly {DeviceIdentity.SlotCount} values", nameof(raw));
      return Enum.GetValues<HardwareSlot>().Select(slot => Hash(slot, raw[(int)slot])).ToArray();
   }

   /// <summary>
   /// One slot: the whole thing is prefixed with the slot's number before hashing, so the same
   /// substring appearing in two different roles does not read as one.
   /// </summary>
   public static uint? Hash(HardwareSlot slot, string? raw)
   {
      // A value rejected by Normalize gives null, which leaves the slot marked absent rather than
      // hashed.
      var normalised = Normalize(raw);
      if (normalised is null)
         return null;

      // The normalised text contains only ASCII letters and digits, so ASCII encoding loses
      // nothing. The slot number prefix keeps equal strings in different slots from hashing alike.
      var salted = HMACSHA256.HashData(Salt, Encoding.ASCII.GetBytes($"{(int)slot}:{normalised}"));
      // Only the first four bytes of the HMAC are kept, big-endian, to fill one 4-byte slot.
      return System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(salted);
   }

   /// <summary>
   /// Normalisation and the placeholder check, without hashing - so the single source of truth
   /// for <i>what counts as a real value</i> is testable, because a client value that drifts from
   /// this is a bug that nothing server-side can fix.
   /// </summary>
   public static string? Normalize(string? raw)
   {
      // Null stays null, so an uncollected slot and a rejected one end up the same.
      if (raw is null)
         return null;

      // Case and anything that is not part of the identifier go; letter count must survive, so
      // "1050262260" and "00000000000000000000000000001050262260" remain different devices.
      var value = new string(raw.Where(char.IsAsciiLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

      // Too short to carry an identity, solid-filled, or on the manufacturers' own refusal list.
      if (value.Length < 4 || value.All(c => c == value[0]) || Placeholders.Contains(value))
         return null;

      return value;
   }

   // Mirrors docs/licensing-system.md §5.1. Compared on the normalised form, so case and
   // formatting cannot take a placeholder past it.
   static readonly HashSet<string> Placeholders = new(StringComparer.Ordinal)
   {
      "TOBEFILLEDBYOEM",
      "DEFAULTSTRING",
      "SYSTEMSERIALNUMBER",
      "BASEBOARDSERIALNUMBER",
      "CHASSISSERIALNUMBER",
      "SERIALNUMBER",
      "SYSTEMPRODUCTNAME",
      "NONE",
      "NULL",
      "NOTAPPLICABLE",
      "NOTSPECIFIED",
      "NOTAVAILABLE",
      "UNKNOWN",
      "INVALID",
      "0123456789",          // build-sheet stand-ins some OEMs ship
      "123456789",
      "1234567890",
      "03000200040005000006000700080009"
   };

   // Domain separator for the derivation, so this number is not reproducible from an ordinary
   // SHA-256 of the same string.
   static readonly byte[] Salt = "BELVEMEX.AI.Lens hardware v1"u8.ToArray();
}
