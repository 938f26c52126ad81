namespace Licensing;
/// <summary>
/// This is stored in a byte, so values must stay within 0 to 255.
/// </summary>
public enum ProtectionKind : byte { Tpm = 0, Soft = 1 }
/// <summary>
/// The explicit values keep the numbering stable if members are reordered.
/// </summary>
public enum DeviceIdSource
{
    SmbiosUuid = 0,
    BoardSerial = 1,
    SystemDiskSerial = 2,
    Processor = 3,
    MachineGuid = 4,
}
/// <summary>
/// Numbering starts at 1, so the default value 0 is not a named term.
/// </summary>
public enum LicenseTerm : byte { Trial = 1, OneMonth = 2, ThreeMonths = 3, TwelveMonths = 4 }
public interface ILicenseVerifier
{
    ProtectionKind Kind { get; }
    byte[] PublicKey { get; }
    byte[] ExtractPayload(byte[] data);
}
/// <summary>
/// Numbering starts at 1, so a zeroed byte does not match any kind.
/// </summary>
public enum RecordKind : byte { ClockRecord = 1, SessionProof = 2 }
/// <summary>Outcome of a license validation.</summary>
public enum ValidationResult
{
    /// <summary>
    /// Valid is 0, so a default-initialised ValidationResult reads as Valid.
    /// </summary>
    Valid = 0,
    NoAuthority = 1,
    Malformed = 2,
    BadSignature = 3,
    WrongDevice = 4,
    UpdateNotCovered = 5,
    Expired = 6,
    ClockUnavailable = 7,
    WrongProduct = 8,
}
