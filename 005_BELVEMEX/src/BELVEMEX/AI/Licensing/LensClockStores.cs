using System.Runtime.Versioning;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// Where the tamper-evident time records are kept, for each copy of the application.
/// </summary>
/// <remarks>
/// Each product keeps its records under its own folder and registry key, so one product's record
/// is only ever read back by that same product.
/// </remarks>
[SupportedOSPlatform("windows")]
public static class LensClockStores
{
   /// <summary>Lens's registry key under <c>HKEY_CURRENT_USER</c>.</summary>
   public const string RegistryKey = @"Software\BELVEMEX.AI.Lens";
   /// <summary>
   /// Every product uses the same value name. Products are kept apart only by each one's own
   /// registry key and data folder, so those must stay distinct per product.
   /// </summary>
   public const string RegistryValue = "TrustedClock";

   /// <summary>
   /// Lens's clock stores - the ones it has always used, so that upgrading never re-introduces a
   /// rollback that was already refused.
   /// </summary>
   /// <remarks>
   /// <c>clock.bin</c> is under <c>%LOCALAPPDATA%</c> in the product's data folder, with a second,
   /// user-scoped record in the registry.
   /// </remarks>
   public static IReadOnlyList<IClockStore> ForCurrentUser()
      => ForCurrentUser(LicenseProduct.Lens);

   /// <summary>
   /// The same two records, under <paramref name="product"/>'s own folder and hive path - so a
   /// copy of any other application on this machine can never read, overwrite or be checked
   /// against them.
   /// </summary>
   public static IReadOnlyList<IClockStore> ForCurrentUser(LicenseProduct product)
      => [
         new FileClockStore(Path.Combine(
               Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
               product.DataFolder, "clock.bin")),
         new RegistryClockStore(product.RegistryKey, RegistryValue),
      ];
}
