/*
 * Validates a license text locally and, before accepting it, opens a server session for it; the
 * text is saved only on success. VerifyAsync trims the text and checks it with LicenseValidator
 * against the license key, product, device, app version and clock. It stops early unless a license
 * was parsed and is valid or reported as bound to another device. It then fetches the current
 * session token, turning server errors into messages via LicenseErrorMessages. For the
 * bound-elsewhere case it validates again, and on success it writes the text to storage and
 * returns the live session with the result.
 */
using System;
using System.Net.Security;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BELVEMEX.AI.Licensing;
using LazyStrings;

namespace Licensing;

internal sealed partial class LicenseClient {
    private HttpClient httpClient;
    private byte[] licenseKey;
    private byte[] sessionKey;
    private Version appVersion;
    private Clock clock;
    private LicenseStorage storage;

    public ProductProfile App { get; }
    public ProductDefinition Product => App.Product;
    public Version AppVersion => appVersion;
    public string MachineCode => Device.A(Product);
    public Clock Clock => clock;
    public HttpClient Server => httpClient;

    public string StoredLicense => storage.ReadLicenseText();

    /// <summary>
    /// Runs the local check only: nothing is sent to the server and nothing is stored; null input
    /// stays null through the trim.
    /// </summary>
    public J Verify(string licenseText) {
        return LicenseValidator.A(licenseText?.Trim(), licenseKey, Product, Device, appVersion, clock);
    }

    public async Task<ActivationResult> VerifyAsync(string licenseText, CancellationToken cancellationToken) {
        string text = licenseText?.Trim();

        J validationResult = LicenseValidator.A(text, licenseKey, Product, Device, appVersion, clock);
        var license = validationResult.License;

        // Only a bound-to-another-device status gets past this check while invalid, so the server
        // can settle it; any other failure returns before any network call, with no session.
        if (license is null || (!validationResult.IsValid && validationResult.Status != i.Alreadyboundtoanotherdevice)) {
            return new ActivationResult(false, validationResult.Message, validationResult.License, null);
        }

        SessionTokenProvider session = new SessionTokenProvider(httpClient, cz, text, license.Id, sessionKey, clock, null, Product, App.GrantNamesClientNonce);
        try {
            // A LensServerException becomes a result with a readable message, and the unused
            // session is disposed; other exception types propagate.
            await session.CurrentAsync(cancellationToken).ConfigureAwait(false);
        } catch (BELVEMEX.AI.Enterprise.MarketData.Client.LensServerException ex) {
            session.Dispose();
            return new ActivationResult(false, LicenseErrorMessages.GetErrorMessage(ex), license, null);
        }

        if (validationResult.Status == i.Alreadyboundtoanotherdevice) {
            // Validation runs again after the server call, and activation fails if it still
            // reports invalid; a null recheck counts as passing.
            J strictRecheck = LicenseValidator.A(text, licenseKey, Product, Device, appVersion, clock);
            if (strictRecheck is not null && !strictRecheck.IsValid) {
                session.Dispose();
                return new ActivationResult(false, strictRecheck.Message, license, null);
            }
        }

        // Storage is written only after every check passes; the session now belongs to the
        // returned result and is not disposed here.
        storage.WriteLicenseText(text);
        return new ActivationResult(true, LazyStringTable.GetString121(), license, session);
    }
}
