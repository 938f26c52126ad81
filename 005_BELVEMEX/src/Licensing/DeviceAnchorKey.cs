using System;
using System.Security.Cryptography;
using System.Runtime.Versioning;

namespace Licensing;

/// <summary>A device-held ECDSA P-256 key: the TPM's if one is usable, the software store's otherwise.</summary>
[SupportedOSPlatform("windows")]
public sealed class DeviceAnchorKey : ILicenseVerifier, IDisposable
{
    /// <summary>
    /// The name is load-bearing: the key is identified by it alone, so changing it orphans every
    /// existing activation on every machine.
    /// </summary>
    public const string DefaultKeyName = "BELVEMEX.AI.Lens.DeviceAnchor.1";

    private readonly CngKey _key;
    private readonly ECDsaCng _ecdsa;

    private DeviceAnchorKey(CngKey key, ProtectionKind kind)
    {
        _key = key;
        _ecdsa = new ECDsaCng(key);
        Kind = kind;
        // The public key is exported once here, so later reads need no provider call.
        PublicKey = _ecdsa.ExportSubjectPublicKeyInfo();
    }

    public ProtectionKind Kind { get; }

    /// <summary>SubjectPublicKeyInfo DER.</summary>
    public byte[] PublicKey { get; }

    /// <summary>
    /// Despite the name, this returns an ECDSA signature over the SHA-256 of data, made with the
    /// device key.
    /// </summary>
    public byte[] ExtractPayload(byte[] data)
        => _ecdsa.SignData(data, HashAlgorithmName.SHA256);

    /// <summary>
    /// Opens the device key, creating it on first call. With <paramref name="preferHardware"/> an
    /// existing TPM key is tried first, then an existing software key, then a new TPM key, and
    /// last a new software key. Without it only the software storage provider is used.
    /// </summary>
    public static DeviceAnchorKey OpenOrCreate(string name = DefaultKeyName, bool preferHardware = true)
    {
        // Existing keys are tried before any creation. A machine that once fell back to software
        // keeps that key instead of gaining a new TPM key whose hash, and so machine code, would
        // differ.
        if (preferHardware)
        {
            var tpm = OpenExisting(name, CngProvider.MicrosoftPlatformCryptoProvider);
            if (tpm != null) return new DeviceAnchorKey(tpm, ProtectionKind.Tpm);
        }

        var existing = OpenExisting(name, CngProvider.MicrosoftSoftwareKeyStorageProvider);
        if (existing != null) return new DeviceAnchorKey(existing, ProtectionKind.Soft);

        if (preferHardware)
        {
            var tpmNew = CreateNew(name, CngProvider.MicrosoftPlatformCryptoProvider);
            if (tpmNew != null) return new DeviceAnchorKey(tpmNew, ProtectionKind.Tpm);
        }

        // This throws only when neither provider could open or create the key.
        var soft = CreateNew(name, CngProvider.MicrosoftSoftwareKeyStorageProvider)
            ?? throw new CryptographicException("No usable device key store.");
        return new DeviceAnchorKey(soft, ProtectionKind.Soft);
    }

    /// <summary>Removes the key from its store.</summary>
    public void DeleteKey()
    {
        _ecdsa.Dispose();
        _key.Delete();
    }

    public void Dispose()
    {
        _ecdsa.Dispose();
        _key.Dispose();
    }

    private static CngKey OpenExisting(string name, CngProvider provider)
    {
        try
        {
            // A provider that is unavailable throws CryptographicException, which counts as "no
            // key" so the fallback chain continues.
            return CngKey.Exists(name, provider) ? CngKey.Open(name, provider) : null;
        }
        catch (CryptographicException) { return null; }
    }

    private static CngKey CreateNew(string name, CngProvider provider)
    {
        try
        {
            // The key is created under its name alone, so every later OpenOrCreate call with the
            // same name finds it.
            return CngKey.Create(CngAlgorithm.ECDsaP256, name, new CngKeyCreationParameters
            {
                Provider = provider,
                // Non-exportable: the private half never leaves the device.
                ExportPolicy = CngExportPolicies.None,
                KeyUsage = CngKeyUsages.Signing,
                KeyCreationOptions = CngKeyCreationOptions.None,
            });
        }
        catch (CryptographicException) { return null; }
    }
}
