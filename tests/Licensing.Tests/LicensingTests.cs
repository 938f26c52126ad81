/*
 * Unit tests for the licensing core. A licence is built for an in-memory P-256 anchor and five raw
 * hardware strings, signed by a per-test authority key, and checked through LicenseVerifier
 * against a TrustedClock pinned by the At time provider. The facts cover machine-code round trips,
 * hardware hashing with a minimum match count, codec parsing, each verifier refusal, the trusted
 * clock's rollback rules with file stores, and session proofs bound to a nonce and a purpose.
 */
using System.Security.Cryptography;
using BELVEMEX.AI.Licensing;
using Xunit;

namespace Licensing.Tests;

public sealed class LicensingTests
{
    // A device anchor with a key made here, standing in for CngDeviceAnchor (Windows only).
    sealed class Anchor : IDeviceAnchor
    {
        public readonly ECDsa Key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        public AnchorKind Kind => AnchorKind.Soft;
        public byte[] PublicKey => Key.ExportSubjectPublicKeyInfo();
        /// <summary>
        /// ECDsa.SignData with only a hash algorithm produces the IEEE P1363 fixed-field format.
        /// </summary>
        public byte[] Sign(byte[] data) => Key.SignData(data, HashAlgorithmName.SHA256);
    }

    /// <summary>
    /// A time provider that always returns the same instant, so expiry and clock checks run at
    /// chosen times.
    /// </summary>
    sealed class At(DateTimeOffset now) : TimeProvider { public override DateTimeOffset GetUtcNow() => now; }

    static readonly string?[] Raw = ["4C4C4544-0042-3510-8052-B4C04F4B4C32", "CN7016354B0042", "S3Z9NB0K123456", "BFEBFBFF000906EA", "3f2504e0-4f89-11d3-9a0c-0305e82c3301"];
    static readonly DateTimeOffset Issued = new(2026, 10, 2, 0, 0, 0, TimeSpan.Zero);
    readonly Anchor _device = new();
    readonly ECDsa _authority = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    byte[] AuthorityKey => _authority.ExportSubjectPublicKeyInfo();

    /// <summary>
    /// Builds the identity from the anchor's public key and the hashed hardware slots.
    /// </summary>
    static DeviceIdentity Device(IDeviceAnchor anchor, IReadOnlyList<string?> raw) => DeviceIdentity.Create(anchor.Kind, anchor.PublicKey, HardwareIds.Hash(raw));

    LicenseData License(int minimumMatches = 3) => new()
    {
        Id = 42, Customer = "آزمون", Plan = LicensePlan.OneMonth, IssuedUtc = Issued, ExpiresUtc = Issued.AddDays(30),
        UpdatesUntil = new Version(1, 4), Device = Device(_device, Raw), MinimumHardwareMatches = minimumMatches,
    };

    static string Issue(LicenseData license, ECDsa key)
    {
        var payload = LicenseCodec.Payload(license);
        return LicenseCodec.Format(payload, key.SignData(LicenseCodec.SignedMessage(payload), HashAlgorithmName.SHA256));
    }

    /// <summary>
    /// By default the check runs one day after issue, at app version 1.4.2, which falls under
    /// UpdatesUntil 1.4.
    /// </summary>
    LicenseStatus Check(string text, DeviceIdentity? device = null, TrustedClock? clock = null, string version = "1.4.2") =>
        LicenseVerifier.Check(text, AuthorityKey, LicenseProduct.Lens, device ?? Device(_device, Raw), Version.Parse(version),
            clock ?? new TrustedClock(_device, [], new At(Issued.AddDays(1)))).Status;

    [Fact]
    public void MachineCode_GroupsTheDeviceKeyAndHardwareHash_AndReadsBack()
    {
        var identity = Device(_device, Raw);
        var code = identity.ToMachineCode();
        // The code is LENS1 followed by eight dash-separated groups of eight digits or capital
        // letters.
        Assert.Matches("^LENS1(-[0-9A-Z]{8}){8}$", code);
        // Parsing ignores case and accepts spaces where the dashes were.
        Assert.Equal(identity, DeviceIdentity.ParseMachineCode(code.ToLowerInvariant().Replace('-', ' ')));
        Assert.True(identity.SameAnchor(DeviceIdentity.ParseMachineCode(code)!));
        Assert.Equal(5, identity.HardwareCount);
        Assert.Null(DeviceIdentity.ParseMachineCode(code, LicenseProduct.IranOption));   // the checksum covers the prefix
        // Changing only the last character makes the code unreadable, so the check covers every
        // character.
        Assert.Null(DeviceIdentity.ParseMachineCode(code[..^1] + (code[^1] == '0' ? '1' : '0')));
    }

    [Fact]
    public void HardwareHash_DropsPlaceholders_AndTheLicenseSaysHowManySlotsMustMatch()
    {
        // Hashing normalises the ids, so lower case and spaces in place of dashes give the same
        // slots.
        Assert.Equal(HardwareIds.Hash(Raw), HardwareIds.Hash([.. Raw.Select(r => r!.ToLowerInvariant().Replace("-", " "))]));
        // A filler vendor string, all zeros, null and a two-character value each hash to an empty
        // slot; only the real id keeps a value.
        var slots = HardwareIds.Hash(["To be filled by O.E.M.", "00000000", null, "ab", Raw[4]]);
        Assert.Equal([null, null, null, null], slots[..4]);
        Assert.NotNull(slots[4]);

        var text = Issue(License(minimumMatches: 4), _authority);
        string?[] oneChanged = [.. Raw], twoChanged = [.. Raw];
        oneChanged[2] = twoChanged[2] = "WD-NEWDISK0001";
        twoChanged[3] = "BFEBFBFF000A0671";
        // With four of five slots required, one changed disk still leaves four matches.
        Assert.Equal(LicenseStatus.Valid, Check(text, Device(_device, oneChanged)));
        // Changing a second slot leaves three matches, so the licence no longer fits the device.
        Assert.Equal(LicenseStatus.WrongDevice, Check(text, Device(_device, twoChanged)));
    }

    [Fact]
    public void Codec_ReadsAWellFormedText_AndRefusesADamagedOne()
    {
        var license = License();
        var text = Issue(license, _authority);
        Assert.StartsWith("LENSLIC1-", text);
        // Split tolerates surrounding spaces and lower case.
        var (payload, signature) = LicenseCodec.Split(" " + text.ToLowerInvariant() + " ")!.Value;
        Assert.Equal(license, LicenseCodec.ReadPayload(payload));
        Assert.Equal(P256.SignatureLength, signature.Length);
        // An extra trailing character, a different prefix and a truncated payload are each refused
        // with null.
        Assert.Null(LicenseCodec.Split(text + "U"));
        Assert.Null(LicenseCodec.Split("IROLIC1" + text[8..]));
        Assert.Null(LicenseCodec.ReadPayload(payload[..^1]));
    }

    [Fact]
    public void Verifier_RefusesOtherProductDeviceExpiryAndKey()
    {
        var license = License();
        var text = Issue(license, _authority);
        Assert.Equal(LicenseStatus.Valid, Check(text));
        Assert.Equal(LicenseStatus.WrongProduct, Check(Issue(license with { Product = LicenseProduct.IranOption }, _authority)));
        Assert.Equal(LicenseStatus.WrongDevice, Check(text, Device(new Anchor(), Raw)));
        // At exactly ExpiresUtc the licence already counts as expired.
        Assert.Equal(LicenseStatus.Expired, Check(text, clock: new TrustedClock(_device, [], new At(license.ExpiresUtc))));
        Assert.Equal(LicenseStatus.BadSignature, Check(Issue(license, ECDsa.Create(ECCurve.NamedCurves.nistP256))));
        // Version 1.5.0 lies beyond UpdatesUntil 1.4.
        Assert.Equal(LicenseStatus.SoftwareUpdateRequired, Check(text, version: "1.5.0"));
        // An empty authority key gives NoAuthority rather than BadSignature.
        Assert.Equal(LicenseStatus.NoAuthority, LicenseVerifier.Check(text, [], LicenseProduct.Lens, license.Device, new Version(1, 4),
            new TrustedClock(_device, [], new At(Issued))).Status);
    }

    [Fact]
    public void TrustedClock_RefusesAClockSetBackBehindItsLastRecord()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        IClockStore[] stores = [new FileClockStore(Path.Combine(folder, "a.bin")), new FileClockStore(Path.Combine(folder, "b.bin"))];
        var day3 = Issued.AddDays(3);
        // Persist records day 3 in both file stores.
        new TrustedClock(_device, stores, new At(day3)).Persist();

        var back = new TrustedClock(_device, stores, new At(day3.AddDays(-1)));
        // A clock one day behind the stored record gives no trusted time at all.
        Assert.Null(back.Now);
        back.Persist();   // a set-back clock records nothing
        Assert.Equal(LicenseStatus.ClockUnavailable, Check(Issue(License(), _authority), clock: back));
        // A later time is accepted as it stands.
        Assert.Equal(day3.AddDays(1), new TrustedClock(_device, stores, new At(day3.AddDays(1))).Now);
        // Records signed by a different anchor do not vouch for this clock, so there is no trusted
        // time.
        Assert.Null(new TrustedClock(new Anchor(), stores, new At(day3.AddDays(1))).Now);   // a record another key signed

        var served = new TrustedClock(_device, [], new At(day3));
        served.ObserveServerTime(day3.AddDays(1));
        // Once the server reports a time a day ahead of the local clock, even a clock with no
        // stores gives no trusted time.
        Assert.Null(served.Now);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SessionProof_VerifiesUnderTheDeviceKey_AndFailsOnAChangedNonce()
    {
        var nonce = RandomNumberGenerator.GetBytes(LensSession.NonceLength);
        var proof = LensSession.Prove(_device, nonce, 42);
        Assert.True(LensSession.VerifyProof(_device.PublicKey, nonce, 42, proof));
        nonce[0] ^= 1;
        // Flipping one bit of the nonce makes the proof fail.
        Assert.False(LensSession.VerifyProof(_device.PublicKey, nonce, 42, proof));
        nonce[0] ^= 1;   // the same bytes under another purpose do not verify either
        // The data is the nonce followed by 42 as an eight-byte big-endian integer.
        Assert.False(DeviceSignature.Verify(_device.PublicKey, DeviceSignaturePurpose.ClockRecord, [.. nonce, 0, 0, 0, 0, 0, 0, 0, 42], proof));
    }
}
