// Stand-in server: builds the one ASP.NET Core app that serves every stand-in route.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BELVEMEX.StandIn;

public static class StandInApp
{
    /// <summary>Self-made certificate for https URLs (CN=127.0.0.1); a test's HttpClient trusts this one.</summary>
    public static X509Certificate2 Certificate { get; } = MakeCertificate();

    /// <summary>Folder of the data files (stubs/data, copied beside the build).</summary>
    public static string DataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.WebHost.UseKestrelHttpsConfiguration();
        builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = Certificate));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.UseWebSockets();
        TsetmcRoutes.Map(app);
        LensMarketRoutes.Map(app);
        LensSessionRoutes.Map(app);
        LensKlineStream.Map(app);
        return app;
    }

    /// <summary>Starts the app on 127.0.0.1 with a free port and returns it with its base address.</summary>
    public static async Task<(WebApplication App, Uri BaseAddress)> StartAsync(bool https = false)
    {
        var app = Build(["--urls", https ? "https://127.0.0.1:0" : "http://127.0.0.1:0"]);
        await app.StartAsync();
        return (app, new Uri(app.Urls.First().TrimEnd('/') + "/"));
    }

    static X509Certificate2 MakeCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(System.Net.IPAddress.Loopback);
        san.AddDnsName("localhost");
        request.CertificateExtensions.Add(san.Build());
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }
}
