/*
 * Declares the shared licensing types: anchor kinds, hardware slots, plans, the signing contract a
 * device anchor must meet, signature purposes and validation outcomes.
 */
namespace BELVEMEX.AI.Licensing;
public enum AnchorKind : byte { Tpm = 0, Soft = 1 }
public enum HardwareSlot
{
    SmbiosUuid = 0,
    BoardSerial = 1,
    SystemDiskSerial = 2,
    Processor = 3,
    MachineGuid = 4,
}
/// <summary>
/// Plans start at 1, so default(LicensePlan) is 0 and matches no named plan.
/// </summary>
public enum LicensePlan : byte { Trial = 1, OneMonth = 2, ThreeMonths = 3, TwelveMonths = 4 }
public interface IDeviceAnchor
{
    AnchorKind Kind { get; }
    byte[] PublicKey { get; }
    byte[] Sign(byte[] data);
}
public enum DeviceSignaturePurpose : byte { ClockRecord = 1, SessionProof = 2 }
/// <summary>Outcome of a license validation.</summary>
public enum LicenseStatus
{
    /// <summary>
    /// Valid is 0, so a default-initialised LicenseStatus reads as Valid.
    /// </summary>
    Valid = 0,
    NoAuthority = 1,
    Malformed = 2,
    BadSignature = 3,
    WrongDevice = 4,
    SoftwareUpdateRequired = 5,
    Expired = 6,
    ClockUnavailable = 7,
    WrongProduct = 8,
}
