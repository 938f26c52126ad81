using Microsoft.Win32;
using System.Runtime.Versioning;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// The same time record, kept under the current user's own registry hive rather than under the
/// application's folder. Being a second place, it can be cross-checked: restoring an old record
/// means the two places stop agreeing, which is exactly what a rollback looks like.
/// </summary>
/// <remarks>
/// <para>
/// This is a default location, not a secret one - anything running as the same user can
/// read or remove it. It raises the cost of the casual copy-and-paste rollback (most software
/// piracy, per <c>docs/anti-piracy.md</c> §2). It is <i>not</i> protection against someone who
/// knows a record exists and where to look.
/// </para>
/// <para>
/// Because it is per-user, the two records agree about at most one user on a machine. Two users
/// each get their own, each checked against the server in their own right.
/// </para>
/// </remarks>
[SupportedOSPlatform("windows")]
public sealed class RegistryClockStore : IClockStore
{
   private readonly string _subKey;
   private readonly string _valueName;

   /// <param name="subKey">Path under <c>HKEY_CURRENT_USER</c>, for example <c>Software\BELVEMEX.AI.Lens</c>.</param>
   /// <param name="valueName">Name of the binary value holding the record.</param>
   public RegistryClockStore(string subKey, string valueName)
   {
      _subKey = subKey;
      _valueName = valueName;
   }

   public byte[]? Read()
   {
      // This opens the key read-only. A missing key gives null here, and the null-conditional
      // below turns that into a missing record.
      using var key = Registry.CurrentUser.OpenSubKey(_subKey);
      // A present-but-not-bytes value is not a record we recognise. Hand back something that is
      // certainly not one, so the caller treats it the way it treats a corrupted file.
      return key?.GetValue(_valueName) switch
      {
         null => null,
         byte[] record => record,
         _ => [],
      };
   }

   public void Write(byte[] record)
   {
      // This creates the key if it is absent and opens it if it exists, so the first write needs
      // no separate setup.
      using var key = Registry.CurrentUser.CreateSubKey(_subKey);
      // The value is stored as Binary so that Read gets a byte array back and does not fall into
      // the unrecognised branch.
      key.SetValue(_valueName, record, RegistryValueKind.Binary);
   }
}
