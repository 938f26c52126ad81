using System.Security.Cryptography;
using System.Runtime.Versioning;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// The device anchor, backed by CNG on Windows.
/// </summary>
/// <remarks>
/// <para>
/// CNG with a <c>.Tpm2</c> export gives hardware on TPM-equipped machines and a <i>software key
/// the same shape and API</i> where there is none (<c>docs/licensing-system.md</c> §8). Exactly one
/// key is kept: if both could exist, which one a device answers with would depend on which loaded
/// first, which is exactly the sort of thing that is different on a customer's machine to yours.
/// </para>
/// <para>
/// The key itself never says which kind it is - that is what the lowest bit of the identity
/// block's discriminator records.
/// </para>
/// </remarks>
[SupportedOSPlatform("windows")]
public sealed class CngDeviceAnchor : IDeviceAnchor, IDisposable
{
   public const string DefaultKeyName = "BELVEMEX.AI.Lens.DeviceAnchor.1";

   private readonly CngKey _key;
   private readonly ECDsaCng _ecdsa;

   private CngDeviceAnchor(CngKey key, AnchorKind kind)
   {
      _key = key;
      _ecdsa = new ECDsaCng(key);
      Kind = kind;
      // The public key is exported once at construction, and the same bytes are used for every
      // identity built from this anchor.
      PublicKey = _ecdsa.ExportSubjectPublicKeyInfo();
   }

   public AnchorKind Kind { get; }
   public byte[] PublicKey { get; }

   public byte[] Sign(byte[] data)
      => _ecdsa.SignData(data, HashAlgorithmName.SHA256);

   /// <summary>
   /// Opens the device key, creating it on first run. Tries the TPM first and falls back to the
   /// software provider - the <i>same</i> provider a software-anchor device creates, so that a
   /// device which gains or loses TPM access keeps one provider and is not read as a different
   /// device (§8).
   /// </summary>
   public static CngDeviceAnchor OpenOrCreate(string keyName = DefaultKeyName, bool useTpm = true)
   {
      // The order is open TPM, open software, create TPM, create software. Both opens come before
      // any create, so an existing software key is reused rather than having a TPM key created
      // alongside it.
      if (useTpm)
      {
         var hardware = TryOpen(keyName, CngProvider.MicrosoftPlatformCryptoProvider);
         if (hardware is not null)
            return new CngDeviceAnchor(hardware, AnchorKind.Tpm);
      }

      var existing = TryOpen(keyName, CngProvider.MicrosoftSoftwareKeyStorageProvider);
      if (existing is not null)
         return new CngDeviceAnchor(existing, AnchorKind.Soft);

      // A TPM key is only created when no key of either kind exists yet.
      if (useTpm)
      {
         var fresh = TryCreate(keyName, CngProvider.MicrosoftPlatformCryptoProvider);
         if (fresh is not null)
            return new CngDeviceAnchor(fresh, AnchorKind.Tpm);
      }

      // If neither provider can create the key, this throws. There is no anchor-less fallback.
      var software = TryCreate(keyName, CngProvider.MicrosoftSoftwareKeyStorageProvider)
         ?? throw new CryptographicException("no Windows key store could hold the device key");
      return new CngDeviceAnchor(software, AnchorKind.Soft);
   }

   /// <summary>Discards the key, so the device comes back as an unknown device and needs a rebind.</summary>
   public void Delete()
   {
      // The signer is released before the key is deleted from its store.
      _ecdsa.Dispose();
      _key.Delete();
   }

   public void Dispose()
   {
      _ecdsa.Dispose();
      _key.Dispose();
   }

   private static CngKey? TryOpen(string name, CngProvider provider)
   {
      try
      {
         return CngKey.Exists(name, provider) ? CngKey.Open(name, provider) : null;
      }
      catch (CryptographicException)
      {
         // An unreadable key is reported as absent, so OpenOrCreate goes on to try the next
         // provider or to create a key.
         return null;   // unreadable ⇒ treated as an unknown device
      }
   }

   private static CngKey? TryCreate(string name, CngProvider provider)
   {
      try
      {
         return CngKey.Create(CngAlgorithm.ECDsaP256, name, new CngKeyCreationParameters
         {
            Provider = provider,
            // The private key can sign inside the device but can never be taken out of it - which
            // is what makes the hardware worth paying for (§8).
            ExportPolicy = CngExportPolicies.None,
            KeyUsage = CngKeyUsages.Signing,
            // Deliberately no UI: asking the user needs a WinForms control in this library
            // (`docs/licensing-system.md` §11, decision noted there). A key that cannot be opened
            // silently is already covered - the caller falls back to the software provider.
            KeyCreationOptions = CngKeyCreationOptions.None,
         });
      }
      catch (CryptographicException)
      {
         return null;
      }
   }
}
