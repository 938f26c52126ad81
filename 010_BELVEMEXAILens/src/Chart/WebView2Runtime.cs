using Microsoft.Web.WebView2.Core;

namespace BELVEMEX.AI.Lens.Chart;

/// <summary>
/// Whether Microsoft's WebView2 runtime is on the machine.
/// 
/// It lives in the operating system rather than in this application, so it is probed on every
/// open rather than once per install — the remedy for a missing runtime is to install it and
/// close and reopen the window. The probe is a parameter only so a test can answer it for a
/// machine that has no Edge on it.
/// </summary>
internal static class WebView2Runtime
{
    /// <summary>Microsoft's evergreen bootstrapper.</summary>
    public const string DownloadPage = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

    /// <summary>
    /// Shown instead of the chart. It states that licence activation works without the runtime.
    /// </summary>
    public const string MissingMessage =
        "برای نمایش چارت، Microsoft Edge WebView2 Runtime لازم است و روی این کامپیوتر نیست.\n" +
        "آن را از سایت مایکروسافت نصب کنید و لنز ICT را دوباره باز کنید. فعال‌سازی لایسنس بدون آن هم کار می‌کند.";

    /// <summary>The installed runtime's version, or null when there is none.</summary>
    public static string? InstalledVersion(Func<string?>? probe = null)
    {
        // A machine with no runtime throws rather than returning null, so both cases end as null.
        try
        {
            string? version = (probe ?? (static () =>
                CoreWebView2Environment.GetAvailableBrowserVersionString()))();
            // An empty version string is treated the same as no runtime.
            return string.IsNullOrEmpty(version) ? null : version;
        }
        catch (WebView2RuntimeNotFoundException)
        {
            return null;
        }
    }
}
