/*
 * Checks desktop activation end to end. A licence is signed with a per-test P-256 authority key
 * for this test's soft device anchor and given to LensActivation, which checks it locally before
 * any HTTP call and keeps its store in a fresh temporary folder that Dispose deletes. Each
 * HttpClient either talks to the app started by StandInApp.StartAsync or uses the Answering
 * handler, which scripts the replies and counts the calls. Further facts cover the activation view
 * model, the server address override, and LensSessionClient refusing a grant that the expected
 * server key did not sign.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Connection;
using BELVEMEX.AI.Licensing;
using BELVEMEX.AI.Licensing.Desktop;
using BELVEMEX.StandIn;
using Xunit;

namespace Licensing.Desktop.Tests;

/// <summary>A software P-256 device anchor, standing where CNG's would on Windows.</summary>
sealed class SoftAnchor : IDeviceAnchor
{
    /// <summary>
    /// The anchor makes a fresh key for each instance, so every test gets its own device identity.
    /// </summary>
    readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    public AnchorKind Kind => AnchorKind.Soft;
    public byte[] PublicKey => _key.ExportSubjectPublicKeyInfo();
    /// <summary>
    /// Signatures use the IEEE P1363 fixed-field format (r and s concatenated, 64 bytes for P-256)
    /// rather than DER.
    /// </summary>
    public byte[] Sign(byte[] data) => _key.SignData(data, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
}

/// <summary>Answers every request with the given function, counting the calls.</summary>
sealed class Answering(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    /// <summary>
    /// A public field the tests read to prove whether a request ever left the client; it is
    /// incremented without synchronisation.
    /// </summary>
    public int Calls;
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Calls++;
        return Task.FromResult(answer(request));
    }
}

public sealed class ActivationTests : IDisposable
{
    /// <summary>
    /// Five hardware slots; the licence built below asks for three of them to match.
    /// </summary>
    static readonly uint?[] Hardware = [11, 22, 33, 44, 55];
    readonly SoftAnchor _anchor = new();
    readonly ECDsa _authority = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    /// <summary>
    /// xUnit builds a new instance for each fact, so each one gets its own uniquely named folder.
    /// </summary>
    readonly string _folder = Path.Combine(Path.GetTempPath(), "lens-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    /// <summary>A licence for this test's device, signed by <paramref name="signer"/> (the test's own authority key).</summary>
    string LicenseText(ECDsa signer)
    {
        // The issue time is now, but never earlier than LicenseCodec.Epoch.
        var issued = DateTimeOffset.FromUnixTimeSeconds(Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), LicenseCodec.Epoch.ToUnixTimeSeconds()));
        var payload = LicenseCodec.Payload(new LicenseData
        {
            Id = 42, Customer = "Test", Plan = LicensePlan.TwelveMonths, IssuedUtc = issued, ExpiresUtc = issued.AddDays(365),
            UpdatesUntil = new Version(9, 9), Device = DeviceIdentity.Create(_anchor.Kind, _anchor.PublicKey, Hardware),
            MinimumHardwareMatches = 3,
        });
        // The signature covers LicenseCodec.SignedMessage(payload), not the raw payload, in the
        // same P1363 format the verifier is given.
        var signature = signer.SignData(LicenseCodec.SignedMessage(payload), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        return LicenseCodec.Format(payload, signature);
    }

    /// <summary>
    /// App version 1.0 is within UpdatesUntil 9.9. The clock has no stores, and the licence store
    /// lives in this test's folder.
    /// </summary>
    LensActivation Activation(HttpClient server) => new(_anchor, Hardware, server, _authority.ExportSubjectPublicKeyInfo(),
        LensServerAuthority.PublicKey, new Version(1, 0), new TrustedClock(_anchor, []), new LensLicenseStore(_folder));

    [Fact]
    public async Task Activation_against_the_stand_in_is_refused_saves_nothing_and_shows_the_servers_message()
    {
        var (app, address) = await StandInApp.StartAsync();
        // `await using` shuts the app down when the test ends.
        await using var _ = app;
        var activation = Activation(new HttpClient { BaseAddress = address });

        var result = await activation.ActivateAsync(LicenseText(_authority), CancellationToken.None);

        Assert.False(result.Succeeded);
        Assert.Null(result.Session);
        // The licence was read and is reported even though activation failed.
        Assert.Equal(42UL, result.License!.Id);
        // The message must be exactly the one LensMessages gives for a 503 with code
        // LENS_DISABLED.
        Assert.Equal(LensMessages.For(new LensServerException(HttpStatusCode.ServiceUnavailable, "LENS_DISABLED", "")), result.Message);
        // A refused activation leaves nothing stored.
        Assert.Null(activation.StoredLicense);
    }

    [Fact]
    public async Task A_licence_failing_the_local_check_never_reaches_the_server()
    {
        var handler = new Answering(_ => new HttpResponseMessage(HttpStatusCode.OK));
        // The address is never dialled, because the handler answers in place of the network.
        var activation = Activation(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:9/") });

        // A fresh, unrelated key signs the licence, so the local check fails with BadSignature.
        var result = await activation.ActivateAsync(LicenseText(ECDsa.Create(ECCurve.NamedCurves.nistP256)), CancellationToken.None);

        Assert.False(result.Succeeded);
        Assert.Equal(LicenseVerifier.Message(LicenseStatus.BadSignature), result.Message);
        // Zero calls proves the server was never contacted.
        Assert.Equal(0, handler.Calls);
        Assert.Null(activation.StoredLicense);
    }

    [Fact]
    public void The_activation_view_model_shows_the_machine_code_copies_it_and_reports_a_refusal()
    {
        var activation = Activation(new HttpClient());
        string? copied = null;
        // The refusal message for unreadable text becomes the view model's opening status, shown
        // as an error.
        var refusal = activation.CheckHere("not a licence").Message;

        var viewModel = new ActivationViewModel(activation, text => copied = text, refusal);

        Assert.StartsWith("LENS1-", viewModel.MachineCode);
        Assert.Equal((refusal, true), (viewModel.Status, viewModel.StatusIsError));
        viewModel.CopyCommand.Execute(null);
        Assert.Equal(viewModel.MachineCode, copied);
        // Copying replaces the error status with the copied notice, which is not shown as an
        // error.
        Assert.Equal((Appearance.MachineCodeCopied, false), (viewModel.Status, viewModel.StatusIsError));
    }

    [Fact]
    public void The_server_override_takes_only_an_absolute_http_or_https_address()
    {
        var lens = LicensedApp.Lens;
        // Surrounding spaces are trimmed and a trailing slash is added.
        Assert.Equal(new Uri("http://127.0.0.1:5080/"), lens.Server("  http://127.0.0.1:5080  "));
        Assert.Equal(new Uri("https://example.test/"), LicensedApp.IranOption.Server("https://example.test/"));
        // Null, empty, a non-HTTP scheme and a relative path all fall back to the very same
        // DefaultServer instance.
        foreach (var ignored in new[] { null, "", "ftp://127.0.0.1/", "relative/path" })
            Assert.Same(lens.DefaultServer, lens.Server(ignored));
    }

    [Fact]
    public async Task The_session_client_refuses_a_grant_not_signed_by_the_server_key()
    {
        using var impostor = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var server = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var now = DateTimeOffset.UtcNow;
        var token = RandomNumberGenerator.GetBytes(32);
        byte[]? nonce = null;
        var handler = new Answering(request =>
        {
            // The challenge reply carries a new 32-byte nonce, kept so that the grant below can
            // echo it.
            if (request.RequestUri!.AbsolutePath.EndsWith("/challenge"))
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(new LensChallengeAnswer(Convert.ToBase64String(nonce = RandomNumberGenerator.GetBytes(32)), now.AddMinutes(2), now)) };
            // A well-formed grant over the right message, signed by a key that is not the server's.
            var grant = new SessionGrant(nonce!, 42, DeviceIdentity.AnchorHash(_anchor.PublicKey), now, now.AddHours(1), SHA256.HashData(token));
            var signature = impostor.SignData(LensSession.GrantMessage(grant), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
            // The token is sent as base64url: no padding, with + and / replaced by - and _.
            var answer = new LensSessionAnswer(Convert.ToBase64String(token).TrimEnd('=').Replace('+', '-').Replace('/', '_'), Convert.ToBase64String(signature), now, now.AddHours(1));
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(answer) };
        });
        using var session = new LensSessionClient(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:9/") },
            _anchor, "LENSLIC1-X", 42, server.ExportSubjectPublicKeyInfo());

        var refused = await Assert.ThrowsAsync<LensServerException>(() => session.CurrentAsync(CancellationToken.None).AsTask());

        Assert.Equal("LENS_GRANT_NOT_SIGNED", refused.Code);
        // Two calls were made, the challenge and the session request; the client does not retry
        // after the refusal.
        Assert.Equal(2, handler.Calls);
        Assert.Null(session.Token);
        // A refused grant sets no token and does not mark the server's time as trusted.
        Assert.False(session.ServerTimeTrusted);
    }
}
