/*
 * Activates a licensed product on this machine by checking the pasted license offline, then
 * opening a server session, and saving the license text only after both steps succeed. The device
 * identity is built once in the constructor from the anchor and hardware values, and every license
 * check uses it together with the authority key, product, app version and clock. A server refusal
 * arrives as a LensServerException, and LensMessages turns its code into the Persian sentence the
 * user sees.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Licensing;
using BELVEMEX.AI.Licensing.Desktop;
using BELVEMEX.AI.Lens.Connection;

namespace BELVEMEX.AI.Lens.Activation;

/// <summary>
/// Succeeded is true, and Session is set, only on the final success path of ActivateAsync; failures
/// may still carry the parsed License.
/// </summary>
internal sealed record ActivationResult(bool Succeeded, string Message, LicenseData? License, LensSessionClient? Session);

/// <summary>
/// One launcher: pick a licensed product, verify the pasted license
/// against the current machine code, open a trusted session with the
/// server, and only then hand the window over. Lens is the product this
/// launcher starts unless another <see cref="LicensedApp"/> is passed in.
/// </summary>
internal sealed class LensActivation
{
    /// <summary>
    /// Supplies the Kind and PublicKey for the device identity and is handed to each session
    /// client.
    /// </summary>
    private readonly IDeviceAnchor _anchor;
    private readonly HttpClient _server;
    private readonly byte[] _authorityPublicKey;
    private readonly byte[] _serverPublicKey;
    private readonly Version _appVersion;
    private readonly TrustedClock _clock;
    private readonly LensLicenseStore _store;

    /// <summary>
    /// A null app falls back to Lens. Device is created here once, so every check made by this
    /// instance uses the same identity.
    /// </summary>
    public LensActivation(
        IDeviceAnchor anchor,
        IReadOnlyList<uint?> hardware,
        HttpClient server,
        byte[] authorityPublicKey,
        byte[] serverPublicKey,
        Version appVersion,
        TrustedClock clock,
        LensLicenseStore store,
        LicensedApp? app = null)
    {
        _anchor = anchor;
        _server = server;
        _authorityPublicKey = authorityPublicKey;
        _serverPublicKey = serverPublicKey;
        _appVersion = appVersion;
        _clock = clock;
        _store = store;
        App = app ?? LicensedApp.Lens;
        Device = DeviceIdentity.Create(_anchor.Kind, _anchor.PublicKey, hardware);
    }

    /// <summary>
    /// Which BELVEMEX.AI product this copy of the Desktop is: read-only after
    /// construction, defaulting to Lens.
    /// </summary>
    public LicensedApp App { get; }

    public LicenseProduct Product => App.Product;
    public Version AppVersion => _appVersion;

    public DeviceIdentity Device { get; }
    /// <summary>
    /// Recomputed on each read from the fixed Device and the current Product.
    /// </summary>
    public string MachineCode => Device.ToMachineCode(Product);
    public AnchorKind AnchorKind => _anchor.Kind;
    public TrustedClock Clock => _clock;
    public HttpClient Server => _server;

    /// <summary>
    /// Reads the store on every access; nothing is cached.
    /// </summary>
    public string? StoredLicense => _store.Read();

    /// <summary>Checks the license text against this machine, without the server.</summary>
    public LicenseCheck CheckHere(string? licenseText)
    {
        // Trimming keeps whitespace around pasted text out of the check; a null input stays null.
        return LicenseVerifier.Check(licenseText?.Trim(), _authorityPublicKey, Product, Device, _appVersion, _clock);
    }

    /// <summary>
    /// Verify the license, open the session, and keep the license on
    /// disk. Nothing is written if anything is not right.
    /// </summary>
    public async Task<ActivationResult> ActivateAsync(string? licenseText, CancellationToken cancellationToken)
    {
        // This same trimmed text is checked, sent to the session and saved, so the stored text is
        // exactly what was verified.
        string? text = licenseText?.Trim();
        LicenseCheck local = LicenseVerifier.Check(text, _authorityPublicKey, Product, Device, _appVersion, _clock);
        LicenseData? license = local.License;
        // Continues only when a license was parsed and it is either valid or fails only for
        // SoftwareUpdateRequired; any other result returns the local message without contacting
        // the server.
        if (license is null || (!local.IsValid && local.Status != LicenseStatus.SoftwareUpdateRequired))
        {
            return new ActivationResult(false, local.Message, local.License, null);
        }

        // The app's two flags are passed through, so how the session behaves depends on the
        // LicensedApp chosen in the constructor.
        var session = new LensSessionClient(
            _server, _anchor, text!, license.Id, _serverPublicKey, _clock, null, Product,
            App.GrantNamesClientNonce,
            App.StopsSessionTakeover);
        try
        {
            // Only LensServerException becomes a failed result; any other exception, including
            // cancellation, reaches the caller.
            await session.CurrentAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (LensServerException refused)
        {
            // The session is disposed before returning, so a failed result never holds an open
            // session.
            session.Dispose();
            return new ActivationResult(false, LensMessages.For(refused), license, null);
        }

        // A license accepted locally only as SoftwareUpdateRequired is checked again after the
        // server call with the same inputs, and activation fails if that second check is invalid.
        if (local.Status == LicenseStatus.SoftwareUpdateRequired)
        {
            LicenseCheck recheck = LicenseVerifier.Check(text, _authorityPublicKey, Product, Device, _appVersion, _clock);
            if (recheck is { IsValid: false })
            {
                session.Dispose();
                return new ActivationResult(false, recheck.Message, license, null);
            }
        }

        // Saving is the last step, so every earlier failure leaves the store unchanged.
        _store.Save(text!);
        return new ActivationResult(true, "لایسنس فعال شد.", license, session);
    }
}

/// <summary>
/// The server speaks one vocabulary of error codes; the owner reads
/// persian sentences, in one place.
/// </summary>
internal static class LensMessages
{
    /// <summary>
    /// Several codes can share one message; for example, LENS_BUSY gets the generic
    /// server-not-ready sentence. An unknown code such as XYZ falls to the default, which shows the
    /// raw code in parentheses.
    /// </summary>
    public static string For(LensServerException refused) => refused.Code switch
    {
        "LENS_UNREACHABLE" => "به سرور وصل نشد. اینترنت را بررسی کنید و دوباره امتحان کنید.",
        "LENS_SESSION_TAKEN" => "این لایسنس همین حالا در پنجرهٔ دیگری از برنامه باز است. آن پنجره را ببندید و دو دقیقه بعد دوباره امتحان کنید.",
        "LENS_CERTIFICATE" => "اتصال امن به سرور تأیید نشد. تاریخ و ساعت ویندوز را روی تنظیم خودکار بگذارید و دوباره امتحان کنید.",
        "LENS_LICENSE_EXPIRED" => "لایسنس تمام شده.",
        "LENS_LICENSE_REVOKED" => "این لایسنس باطل شده است. با پشتیبانی تماس بگیرید.",
        "LENS_WRONG_DEVICE" or "LENS_BAD_PROOF" => "این لایسنس برای این کامپیوتر نیست.",
        "LENS_BAD_REQUEST" or "LENS_LICENSE_INVALID" or "LENS_CHALLENGE_UNKNOWN" => "سرور این لایسنس را نپذیرفت. آن را کامل و بدون تغییر بچسبانید.",
        "LENS_RATE_LIMITED" or "LENS_TOO_MANY_STREAMS" => "درخواست\u200Cها زیاد شد. چند دقیقه بعد دوباره امتحان کنید.",
        "LENS_GRANT_NOT_SIGNED" => "پاسخ از سرور BELVEMEX نبود. اتصال را بررسی کنید.",
        "LENS_NO_SESSION" => "نشست با سرور تمام شد. دوباره امتحان کنید.",
        "LENS_REJECTED_BY_EXCHANGE" => "صرافی این درخواست را نپذیرفت. نماد یا بازه را بررسی کنید.",
        "LENS_NO_SERVER_KEY" or "LENS_SERVER_KEY_PATH" or "LENS_NO_AUTHORITY" or "LENS_ADMIN_OFF" or "LENS_UPSTREAM_UNAVAILABLE" or "LENS_DISABLED" or "LENS_NO_REVOCATION_PATH" or "LENS_SERVER_KEY_INVALID" or "LENS_SERVER_KEY_IN_SITE" or "LENS_REVOCATION_UNAVAILABLE" or "LENS_SERVER_KEY_IS_AUTHORITY" or "LENS_BUSY" or "IRO_DISABLED" => "سرور فعلاً آماده نیست. کمی بعد دوباره امتحان کنید.",
        _ => "سرور درخواست را نپذیرفت (" + refused.Code + ").",
    };
}
