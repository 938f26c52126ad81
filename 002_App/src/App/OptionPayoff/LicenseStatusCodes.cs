namespace App.OptionPayoff;

/// <summary>The codes a licence re-check reports when it refuses the licence.</summary>
internal static class LicenseStatusCodes
{
    public const string SignatureInvalid = nameof(SignatureInvalid);
    public const string AuthorityKeyMismatch = nameof(AuthorityKeyMismatch);
    public const string ValidityReversed = nameof(ValidityReversed);
    public const string LicenseNotYetValid = nameof(LicenseNotYetValid);
    public const string LicenseExpired = nameof(LicenseExpired);
}

/// <summary>
/// Texts by key. The app's texts are not in this repository, so a key stands for its own text.
/// </summary>
internal static class I18n
{
    public static string Get(string key) => key;
}
