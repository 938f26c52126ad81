namespace BELVEMEX.AI.Licensing;

/// <summary>
/// The one signing key all licenses use (<c>docs/spec.md</c> §3.4). The public half ships here;
/// the private half lives only on the staff PC and never enters this repository.
/// </summary>
public static class LicenseAuthority
{
    /// <summary>
    /// base64, the SubjectPublicKeyInfo of the P-256 key the licenses are signed with
    /// (<c>docs/spec.md</c> §3.4).
    /// </summary>
    public const string ProductionPublicKeyBase64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEzzf5ag2ZwLsf8lrbC7x3TiitZU8RUGeHlMgounBsUe+mtP51E73I3rkLWJIuVopDX8AAQY9b+u+W58y/WD4WmQ==";

    /// <summary>
    /// This decodes again on every read and returns a new array each time. The constant is a
    /// SubjectPublicKeyInfo, not a raw point.
    /// </summary>
    public static byte[] ProductionPublicKey =>
        ProductionPublicKeyBase64.Length == 0 ? [] : Convert.FromBase64String(ProductionPublicKeyBase64);
}
