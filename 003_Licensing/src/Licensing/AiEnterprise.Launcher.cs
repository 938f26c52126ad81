/*
 * Builds HTTPS handlers whose server-certificate check falls back to two certificates embedded
 * here as base64. CreateHttpHandler installs Validate as the TLS callback. Validate passes a clean
 * platform result straight through. Only for a pure chain error does it ask IsChainTrusted to
 * rebuild the chain against the static Roots collection, which is decoded once from the two
 * constants. Any other policy error is refused.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BELVEMEX.AI.Lens.Connection;

internal static class LensTls
{
    /// <summary>
    /// Base64 of a DER certificate, decoded into Roots by the type initialiser; an edited character
    /// can make that initialiser throw, leaving the class unusable, or yield a different
    /// certificate.
    /// </summary>
    private const string RootX1 =
        "MIIFazCCA1OgAwIBAgIRAIIQz7DSQONZRGPgu2OCiwAwDQYJKoZIhvcNAQELBQAw" +
        "TzELMAkGA1UEBhMCVVMxKTAnBgNVBAoTIEludGVybmV0IFNlY3VyaXR5IFJlc2Vh" +
        "cmNoIEdyb3VwMRUwEwYDVQQDEwxJU1JHIFJvb3QgWDEwHhcNMTUwNjA0MTEwNDM4" +
        "WhcNMzUwNjA0MTEwNDM4WjBPMQswCQYDVQQGEwJVUzEpMCcGA1UEChMgSW50ZXJu" +
        "ZXQgU2VjdXJpdHkgUmVzZWFyY2ggR3JvdXAxFTATBgNVBAMTDElTUkcgUm9vdCBY" +
        "MTCCAiIwDQYJKoZIhvcNAQEBBQADggIPADCCAgoCggIBAK3oJHP0FDfzm54rVygc" +
        "h77ct984kIxuPOZXoHj3dcKi/vVqbvYATyjb3miGbESTtrFj/RQSa78f0uoxmyF+" +
        "0TM8ukj13Xnfs7j/EvEhmkvBioZxaUpmZmyPfjxwv60pIgbz5MDmgK7iS4+3mX6U" +
        "A5/TR5d8mUgjU+g4rk8Kb4Mu0UlXjIB0ttov0DiNewNwIRt18jA8+o+u3dpjq+sW" +
        "T8KOEUt+zwvo/7V3LvSye0rgTBIlDHCNAymg4VMk7BPZ7hm/ELNKjD+Jo2FR3qyH" +
        "B5T0Y3HsLuJvW5iB4YlcNHlsdu87kGJ55tukmi8mxdAQ4Q7e2RCOFvu396j3x+UC" +
        "B5iPNgiV5+I3lg02dZ77DnKxHZu8A/lJBdiB3QW0KtZB6awBdpUKD9jf1b0SHzUv" +
        "KBds0pjBqAlkd25HN7rOrFleaJ1/ctaJxQZBKT5ZPt0m9STJEadao0xAH0ahmbWn" +
        "OlFuhjuefXKnEgV4We0+UXgVCwOPjdAvBbI+e0ocS3MFEvzG6uBQE3xDk3SzynTn" +
        "jh8BCNAw1FtxNrQHusEwMFxIt4I7mKZ9YIqioymCzLq9gwQbooMDQaHWBfEbwrbw" +
        "qHyGO0aoSCqI3Haadr8faqU9GY/rOPNk3sgrDQoo//fb4hVC1CLQJ13hef4Y53CI" +
        "rU7m2Ys6xt0nUW7/vGT1M0NPAgMBAAGjQjBAMA4GA1UdDwEB/wQEAwIBBjAPBgNV" +
        "HRMBAf8EBTADAQH/MB0GA1UdDgQWBBR5tFnme7bl5AFzgAiIyBpY9umbbjANBgkq" +
        "hkiG9w0BAQsFAAOCAgEAVR9YqbyyqFDQDLHYGmkgJykIrGF1XIpu+ILlaS/V9lZL" +
        "ubhzEFnTIZd+50xx+7LSYK05qAvqFyFWhfFQDlnrzuBZ6brJFe+GnY+EgPbk6ZGQ" +
        "3BebYhtF8GaV0nxvwuo77x/Py9auJ/GpsMiu/X1+mvoiBOv/2X/qkSsisRcOj/KK" +
        "NFtY2PwByVS5uCbMiogziUwthDyC3+6WVwW6LLv3xLfHTjuCvjHIInNzktHCgKQ5" +
        "ORAzI4JMPJ+GslWYHb4phowim57iaztXOoJwTdwJx4nLCgdNbOhdjsnvzqvHu7Ur" +
        "TkXWStAmzOVyyghqpZXjFaH3pO3JLF+l+/+sKAIuvtd7u+Nxe5AW0wdeRlN8Nwd" +
        "CjNPElpzVmbUq4JUagEiuTDkHzsxHpFKVK7q4+63SM1N95R1NbdWhscdCb+ZAJzV" +
        "coyi3B43njTOQ5yOf+1CceWxG1bQVs5ZufpsMljq4Ui0/1lvh+wjChP4kqKOJ2qx" +
        "q4RgqsahDYVvTH9w7jXbyLeiNdd8XM2w9U/t7y0Ff/9yi0GE44Za4rF2LN9d11TP" +
        "AmRGunUHBcnWEvgJBQl9nJEiU0Zsnvgc/ubhPgXRR4Xq37Z0j4r7g1SgEEzwxA57" +
        "demyPxgcYxn/eR44/KJ4EBs+lVDR3veyJm+kXQ99b21/+jh5Xos1AnX5iItreGCc=";

    /// <summary>
    /// Second embedded certificate; a chain ending at either one is accepted.
    /// </summary>
    private const string RootX2 =
        "MIICGzCCAaGgAwIBAgIQQdKd0XLq7qeAwSxs6S+HUjAKBggqhkjOPQQDAzBPMQsw" +
        "CQYDVQQGEwJVUzEpMCcGA1UEChMgSW50ZXJuZXQgU2VjdXJpdHkgUmVzZWFyY2gg" +
        "R3JvdXAxFTATBgNVBAMTDElTUkcgUm9vdCBYMjAeFw0yMDA5MDQwMDAwMDBaFw00" +
        "MDA5MTcxNjAwMDBaME8xCzAJBgNVBAYTAlVTMSkwJwYDVQQKEyBJbnRlcm5ldCBT" +
        "ZWN1cml0eSBSZXNlYXJjaCBHcm91cDEVMBMGA1UEAxMMSVNSRyBSb290IFgyMHYw" +
        "EAYHKoZIzj0CAQYFK4EEACIDYgAEzZvVn4CDCuwJSvMWSj5cz3es3mcFDR0HttwW" +
        "+1qLFNvicWDEukWVEYmO6gbf9yoWHKS5xcUy4APgHoIYOIvXRdgKam7mAHf7AlF9" +
        "ItgKbppbd9/w+kHsOdx1ymgHDB/qo0IwQDAOBgNVHQ8BAf8EBAMCAQYwDwYDVR0T" +
        "AQH/BAUwAwEB/zAdBgNVHQ4EFgQUfEKWrt5LSDv6kviejM9ti6lyN5UwCgYIKoZI" +
        "zj0EAwMDaAAwZQIwe3lORlCEwkSHRhtFcP9Ymd70/aTSVaYgLXTWNLxBo1BfASdW" +
        "tL4ndQavEi51mI38AjEAi/V3bNTIZargCyzuFJ0nN6T5U6VR5CmD1/iQMVtCnwr1" +
        "/q4AaOeMSQ+2b1tbFfLn";

    /// <summary>
    /// Each call yields a new handler, so disposing one client's handler leaves the others working.
    /// </summary>
    public static SocketsHttpHandler CreateHttpHandler()
    {
        SocketsHttpHandler handler = new SocketsHttpHandler();
        // Once set, this callback alone decides every TLS connection through the handler; the
        // platform's findings arrive only as the errors argument.
        handler.SslOptions.RemoteCertificateValidationCallback = Validate;
        return handler;
    }

    /// <summary>
    /// Cases: None returns true without rebuilding; RemoteCertificateChainErrors alone, with a
    /// certificate, goes to IsChainTrusted at the current local time; a name mismatch, alone or
    /// combined with chain errors, returns false because the flags are compared by exact equality.
    /// </summary>
    public static bool Validate(object sender, X509Certificate? remote, X509Chain? received, SslPolicyErrors errors) =>
        errors == SslPolicyErrors.None ||
        (errors == SslPolicyErrors.RemoteCertificateChainErrors &&
            remote is not null &&
            IsChainTrusted(remote, received, DateTime.Now));

    /// <summary>
    /// Rebuilds the chain from the leaf so that it may end only at a certificate in Roots, judged
    /// at the given time and without network access; returns false when no such path exists.
    /// </summary>
    internal static bool IsChainTrusted(X509Certificate remote, X509Chain? sent, DateTime at)
    {
        using X509Certificate2 leaf = X509CertificateLoader.LoadCertificate(remote.GetRawCertData());
        using X509Chain chain = new();
        // The machine's root store is not consulted; the chain must end in CustomTrustStore.
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.AddRange(Roots);
        // Revocation is not checked, so building needs no network round trip.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        // Validity periods are judged at the supplied moment rather than whenever Build happens to
        // run.
        chain.ChainPolicy.VerificationTime = at;
        // With downloads off, an intermediate not supplied below cannot be fetched, and the build
        // fails.
        chain.ChainPolicy.DisableCertificateDownloads = true;

        // sent is the chain the platform already built, possibly partial; when it is null only the
        // leaf is available.
        if (sent is not null)
        {
            // Both its extra certificates and every element it reached are offered as candidate
            // intermediates; Build uses whichever of them form a path to a root.
            chain.ChainPolicy.ExtraStore.AddRange(sent.ChainPolicy.ExtraStore);
            foreach (X509ChainElement element in sent.ChainElements)
            {
                chain.ChainPolicy.ExtraStore.Add(element.Certificate);
            }
        }

        // False on any chain status problem, for example an expired intermediate or a path ending
        // outside Roots.
        return chain.Build(leaf);
    }

    /// <summary>
    /// Static readonly, so both certificates are decoded once per process and shared by every
    /// handler and validation.
    /// </summary>
    internal static readonly X509Certificate2Collection Roots = new()
    {
        X509CertificateLoader.LoadCertificate(Convert.FromBase64String(RootX1)),
        X509CertificateLoader.LoadCertificate(Convert.FromBase64String(RootX2)),
    };
}
