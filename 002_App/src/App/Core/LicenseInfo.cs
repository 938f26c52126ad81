namespace App.Core;

/// <summary>
/// The installed licence: its text, the two trust keys and its expiry, plus the
/// process-wide current instance.
/// </summary>
internal sealed class LicenseInfo
{
    public string License { get; }
    public byte[] AuthorityKey { get; }
    public byte[] ServerKey { get; }
    private Func<DateTimeOffset?> _expiry;

    /// <param name="expiry">When the server's last signed grant runs out; null while there is none.</param>
    public LicenseInfo(string license, byte[] authorityKey, byte[] serverKey, Func<DateTimeOffset?> expiry)
    {
        License = license;
        AuthorityKey = authorityKey;
        ServerKey = serverKey;
        _expiry = expiry;
    }
    /// <summary>
    /// A const, so every check against it is fixed when the code is compiled.
    /// </summary>
    public const bool Enforced = true;
    public DateTimeOffset? GetExpiry() => _expiry();

    private static LicenseInfo? _current;
    public static LicenseInfo? Current
    {
        // Volatile access so a licence installed on one thread is seen by the checks running on
        // others.
        get => Volatile.Read(in _current);
        set => Volatile.Write(ref _current, value);
    }
}
