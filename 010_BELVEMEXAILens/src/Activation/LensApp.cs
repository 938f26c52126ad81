using BELVEMEX.AI.Licensing.Desktop;

namespace BELVEMEX.AI.Lens.Activation;

/// <summary>
/// What Lens keeps between runs: its single serial and the server it reaches, in its own folder, so Lens
/// and Sentinel installed side by side never touch each other's activation.
/// </summary>
internal static class LensApp
{
    /// <summary>The serial's folder, beside Sentinel's so the two layouts mirror each other.</summary>
    public const string SettingsFolder = "BELVEMEX.AI.Lens";

    /// <summary>The environment variable a developer uses to point Lens at a local server.</summary>
    public const string ServerVariable = "BELVEMEX_LENS_SERVER";

    /// <summary>The server Lens asks unless told otherwise. This is the same server Sentinel asks.</summary>
    public static readonly Uri DefaultServer = LicensedApp.Lens.DefaultServer;

    /// <summary>The server to ask, given a developer's override.</summary>
    public static Uri Server(string? overrideValue) => LicensedApp.Lens.Server(overrideValue);

    /// <summary>This build's version, for the activation form.</summary>
    public static Version Version => typeof(LensApp).Assembly.GetName().Version ?? new Version(0, 0);
}
