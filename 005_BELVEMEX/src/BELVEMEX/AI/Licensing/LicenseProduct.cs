namespace BELVEMEX.AI.Licensing;

using System.Text;

/// <summary>
/// What a license unlocks — the name a license carries, the domain its key is signed under, and
/// where the product keeps its state. One value, kept in one place, closing a question each of
/// its columns left open: Lens' payload has no type byte (§3.3 — and a key must start with its
/// version, §3.2), so its entry has <see cref="TagsPayload"/> false and a domain every key since
/// 1.4.17 has been signed under. Adding a product appends to <see cref="All"/>; no existing entry
/// changes (§8 238) — nothing here is configuration, and a second table of these values is the
/// fork §8 107 forbids.
/// </summary>
public sealed class LicenseProduct
{
    /// <summary>An identifier the format carries, so it never changes to say something different.</summary>
    public byte Id { get; }
    /// <summary>The product's own name for its own text — a log line, an error, never user interface.</summary>
    public string Code { get; }
    /// <summary>Always Persian, always a constant (§8 256, §8 272).</summary>
    public string Name { get; }
    /// <summary>The machine code's own header — the payload behind it is the product's own layout too.</summary>
    public string MachineCodePrefix { get; }
    /// <summary>The license text's prefix — what <see cref="LicenseCodec.TextPrefix"/> is for the Lens.</summary>
    public string LicensePrefix { get; }
    /// <summary>The payload layout this reader keeps — 1 is the Lens', which is untagged because of what the version byte means.</summary>
    public byte FormatVersion { get; }
    /// <summary>The domain a license's key is signed under — <c>BELVEMEX.AI.Lens license v1</c> plus its zero byte, so a key from another product cannot move (§3.3).</summary>
    public ReadOnlyMemory<byte> LicenseDomain { get; }
    /// <summary>The domain a session grant is signed under.</summary>
    public ReadOnlyMemory<byte> GrantDomain { get; }
    /// <summary>The device anchor's own identifier — one software's anchor must not sign another product's message (§3.1, §3.16).</summary>
    public string DeviceKeyName { get; }
    /// <summary>The product's own folder name, under %PROGRAMDATA% — what the clock's ceiling files against, and, with <see cref="RegistryKey"/>, what the product's state reads so two products on one machine do not read one another's grants.</summary>
    public string DataFolder { get; }
    /// <summary>The registry key the anchor keeps — the Lens' is what the first release wrote (§3.1).</summary>
    public string RegistryKey => @"Software\" + DataFolder;
    /// <summary>The server route a proof is asked for — the Lens' is what every copy sends since 1.4.17.</summary>
    public string ChallengeRoute => "/api/" + Code + "/v1/session/challenge";
    /// <summary>The server route a proof and its grant meet at.</summary>
    public string SessionRoute => "/api/" + Code + "/v1/session";
    /// <summary>Whether this product's licenses carry the product byte — every product but the <see cref="Lens"/> does.</summary>
    public bool TagsPayload => FormatVersion >= 2;

    private LicenseProduct(
        byte id, string code, string name, string machineCodePrefix, string licensePrefix,
        byte formatVersion, string licenseDomain, string grantDomain,
        string deviceKeyName, string dataFolder)
    {
        Id = id;
        Code = code;
        Name = name;
        MachineCodePrefix = machineCodePrefix;
        LicensePrefix = licensePrefix;
        FormatVersion = formatVersion;
        // ASCII encoding: every domain here is plain ASCII ending in a zero byte, and those bytes
        // are exactly what keys and grants are signed over.
        LicenseDomain = Encoding.ASCII.GetBytes(licenseDomain);
        GrantDomain = Encoding.ASCII.GetBytes(grantDomain);
        DeviceKeyName = deviceKeyName;
        DataFolder = dataFolder;
    }

    /// <summary>لنز ICT. Untagged: its keys were issued before products existed.</summary>
    public static LicenseProduct Lens { get; } = new(
        id: 1, code: "lens", name: "لنز ICT",
        machineCodePrefix: "LENS1", licensePrefix: LicenseCodec.TextPrefix, formatVersion: 1,
        licenseDomain: "BELVEMEX.AI.Lens license v1\0", grantDomain: "BELVEMEX.AI.Lens session grant v1\0",
        deviceKeyName: "BELVEMEX.AI.Lens.DeviceAnchor.1", dataFolder: "BELVEMEX.AI.Lens");

    /// <summary>آزمایشگاه آپشن — a blood-test factor result program for laboratories.</summary>
    public static LicenseProduct IranOption { get; } = new(
        id: 2, code: "iran-option", name: "آزمایشگاه آپشن",
        machineCodePrefix: "IRO1", licensePrefix: "IROLIC1", formatVersion: 2,
        licenseDomain: "BELVEMEX.AI.IranOption license v1\0", grantDomain: "BELVEMEX.AI.IranOption session grant v1\0",
        deviceKeyName: "BELVEMEX.AI.IranOption.DeviceAnchor.1", dataFolder: "BELVEMEX.AI.IranOption");

    /// <summary>
    /// Split and both lookups search this list in order. A new product goes at the end.
    /// </summary>
    public static IReadOnlyList<LicenseProduct> All { get; } = [Lens, IranOption];

    /// <summary>The product a license payload's id byte names — <c>null</c> for a byte no build of ours wrote.</summary>
    public static LicenseProduct? FromId(byte id) => All.FirstOrDefault(p => p.Id == id);

    /// <summary>By the code an address or a now-file names; case-insensitive, because a file's case is not the product's.</summary>
    public static LicenseProduct? FromCode(string? code) =>
        All.FirstOrDefault(p => string.Equals(p.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));

    public override string ToString() => Code;
}
