/*
 * Reads five hardware identifiers on Windows into an array indexed by HardwareSlot. Each read goes
 * through Slot, which turns an expected failure into null for that slot only. SMBIOS comes from
 * the firmware table API, the disk serial from two device IOCTLs (first the volume, then its
 * physical drive), the processor id from CPUID, and the machine GUID from the registry. The raw
 * bytes from SMBIOS and the disks are decoded by HardwareTables.
 */
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// Collects the five raw strings <see cref="HardwareIds.Hash(IReadOnlyList{string?})"/> takes, in
/// <see cref="HardwareSlot"/> order: SMBIOS UUID, baseboard serial, system disk serial, processor id
/// and the Windows machine GUID. A slot that cannot be read is null; off Windows every slot is.
/// </summary>
public static class HardwareCollector
{
   public static string?[] Collect()
   {
      // The array is sized by DeviceIdentity.SlotCount and indexed by casting HardwareSlot, so the
      // two must agree.
      var raw = new string?[DeviceIdentity.SlotCount];
      if (!OperatingSystem.IsWindows())
         return raw;
      (raw[(int)HardwareSlot.SmbiosUuid], raw[(int)HardwareSlot.BoardSerial]) = Slot(() => HardwareTables.Smbios(Smbios()));
      raw[(int)HardwareSlot.SystemDiskSerial] = Slot(SystemDiskSerial);
      raw[(int)HardwareSlot.Processor] = Slot(ProcessorId);
      raw[(int)HardwareSlot.MachineGuid] = Slot(MachineGuid);
      return raw;
   }

   /// <summary>
   /// Catches only I/O, access, security and interop exceptions; any other exception propagates.
   /// For the tuple read, default is a pair of nulls.
   /// </summary>
   private static T? Slot<T>(Func<T> read)
   {
      try { return read(); }
      catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException or ExternalException) { return default; }
   }

   [SupportedOSPlatform("windows")]
   private static byte[] Smbios()
   {
      const uint Rsmb = 0x52534D42;   // 'RSMB', the raw SMBIOS provider
      // The first call, with no buffer, returns the size needed, and the second call fills the
      // buffer. A zero size, or a second call that returns a different size, gives an empty array.
      var size = GetSystemFirmwareTable(Rsmb, 0, null, 0);
      var table = new byte[size];
      return size > 0 && GetSystemFirmwareTable(Rsmb, 0, table, size) == size ? table : [];
   }

   [SupportedOSPlatform("windows")]
   private static string? SystemDiskSerial()
   {
      const uint VolumeDiskExtents = 0x00560000, StorageQueryProperty = 0x002D1400;
      // Builds a path such as \\.\C: from the root of the system directory.
      var volume = @"\\.\" + Path.GetPathRoot(Environment.SystemDirectory)!.TrimEnd('\\');
      // The volume's disk extents give the number of the physical drive behind it, which names
      // \\.\PhysicalDriveN.
      var extents = Ioctl(volume, VolumeDiskExtents, []);
      if (extents is null || HardwareTables.FirstDiskNumber(extents) is not { } disk)
         return null;
      // STORAGE_PROPERTY_QUERY: StorageDeviceProperty, PropertyStandardQuery.
      var descriptor = Ioctl($@"\\.\PhysicalDrive{disk}", StorageQueryProperty, new byte[12]);
      return descriptor is null ? null : HardwareTables.DiskSerial(descriptor);
   }

   private static string? ProcessorId()
   {
      if (!X86Base.IsSupported)
         return null;
      // CPUID leaf 1 gives the family/model signature in eax and feature flags in edx. They are
      // printed as 16 hex digits, edx first.
      var (eax, _, _, edx) = X86Base.CpuId(1, 0);
      return $"{edx:X8}{eax:X8}";
   }

   [SupportedOSPlatform("windows")]
   private static string? MachineGuid()
   {
      // The 64-bit view is used so that a 32-bit process reads the same key as a 64-bit one.
      using var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
      using var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
      return key?.GetValue("MachineGuid") as string;
   }

   [SupportedOSPlatform("windows")]
   private static byte[]? Ioctl(string device, uint code, byte[] input)
   {
      // No access rights asked: these queries need none, so no elevation either.
      using var handle = CreateFileW(device, 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
      if (handle.IsInvalid)
         return null;
      // Replies are read into a fixed 1024-byte buffer and trimmed to the bytes written. A failed
      // call returns null.
      var output = new byte[1024];
      return DeviceIoControl(handle, code, input, (uint)input.Length, output, (uint)output.Length, out var written, IntPtr.Zero)
         ? output[..(int)written]
         : null;
   }

   [DllImport("kernel32.dll", SetLastError = true)]
   private static extern uint GetSystemFirmwareTable(uint provider, uint tableId, byte[]? buffer, uint size);

   [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
   private static extern SafeFileHandle CreateFileW(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

   [DllImport("kernel32.dll", SetLastError = true)]
   private static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] input, uint inputSize, byte[] output, uint outputSize, out uint returned, IntPtr overlapped);
}
