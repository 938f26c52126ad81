using System.Runtime.InteropServices;
using System.Windows.Media;
using BELVEMEX.AI.Licensing;

namespace BELVEMEX.AI.Licensing.Desktop;

/// <summary>The shape of a licensed desktop app: Lens and IranOption differ in product, copy and assets, not in how they are licensed.</summary>
public sealed record LicensedApp
{
  /// <summary>BELVEMEX's server: where every licensed app asks, unless an override names a different one.</summary>
  public static readonly Uri RelayServer = new("https://203.0.113.10");

  /// <summary>Lens: ICT analysis, no trading. StopsSessionTakeover turns the session-takeover guard on.</summary>
  public static LicensedApp Lens { get; } = new()
  {
    Product = LicenseProduct.Lens,
    DisplayName = "لنز ICT",
    StartTagline = "تحلیل ICT، بدون معامله · محصول BELVEMEX.AI",
    IconUri = "pack://application:,,,/BELVEMEX.AI.Lens;component/Assets/lens-icon.ico",
    LogoUri = "pack://application:,,,/BELVEMEX.AI.Lens;component/Assets/lens-icon-256.png",
    DefaultServer = RelayServer,
    ServerVariable = "BELVEMEX_LENS_SERVER",
    StopsSessionTakeover = true,
  };

  /// <summary>IranOption: the strategy laboratory; GrantNamesClientNonce signs the device's nonce too, the one client-bound asker's grant.</summary>
  public static LicensedApp IranOption { get; } = new()
  {
    Product = LicenseProduct.IranOption,
    DisplayName = "آزمایشگاه آپشن",
    StartTagline = "تحلیل عمیق استراتژی\u200Cهای آپشن · Analyze Beyond the Surface · محصول BELVEMEX.AI",
    IconUri = "pack://application:,,,/BELVEMEX.AI.IranOption;component/Assets/iran-option.ico",
    LogoUri = "pack://application:,,,/BELVEMEX.AI.IranOption;component/Assets/iran-option-light-256.png",
    DefaultServer = RelayServer,
    ServerVariable = "BELVEMEX_IRAN_OPTION_SERVER",
    GrantNamesClientNonce = true,
  };

  /// <inheritdoc cref="LicenseProduct"/>
  public required LicenseProduct Product { get; init; }

  /// <summary>The window title and label: Lens: "لنز ICT"; IranOption: "آزمایشگاه آپشن".</summary>
  public required string DisplayName { get; init; }

  /// <summary>The first status line: Lens: "تحلیل ICT، بدون معامله · محصول BELVEMEX.AI". Analysis of hypothetical scenarios, never "signal" and never "make millions".</summary>
  public required string StartTagline { get; init; }

  /// <summary>Chrome icon, a pack:// URI of .ico.</summary>
  public required string IconUri { get; init; }

  /// <summary>Sidebar logo, a pack:// URI of .png.</summary>
  public required string LogoUri { get; init; }

  /// <summary>The server asked when no override applies.</summary>
  public required Uri DefaultServer { get; init; }

  /// <summary>A support-only override, e.g. BELVEMEX_LENS_SERVER; the product has no server field.</summary>
  public required string ServerVariable { get; init; }

  /// <summary>IranOption: the asker signs the device's own nonce into the proof as well, the one client-bound asker's grant.</summary>
  public bool GrantNamesClientNonce { get; init; }

  /// <summary>Lens stops a second copy fighting for the session: three quick re-openings in a row pause the session for two minutes.</summary>
  public bool StopsSessionTakeover { get; init; }

  /// <summary>The app's folder under %LOCALAPPDATA% (LicenseProduct.DataFolder).</summary>
  public string SettingsFolder => Product.DataFolder;

  /// <summary>The shortcut's file name, after the display name.</summary>
  public string ShortcutFileName => DisplayName + ".lnk";

  /// <summary>The server to ask, the override rule in one place: an absolute http or https address, or the build's own, never empty.</summary>
  public Uri Server(string? overrideValue)
      => Uri.TryCreate(overrideValue?.Trim(), UriKind.Absolute, out var u)
         && (u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeHttp)
          ? u
          : DefaultServer;

  /// <summary>Chrome icon; null when the pack cannot be read (WPF's default icon is shown).</summary>
  public ImageSource? Icon => Load(IconUri);

  /// <summary>The sidebar logo; null when the pack cannot be read.</summary>
  public ImageSource? Logo => Load(LogoUri);

  /// <summary>
  /// Returns null rather than throwing, so a missing or unreadable asset leaves the window without
  /// an icon or logo instead of stopping startup.
  /// </summary>
  private static ImageSource? Load(string uri)
  {
    try
    {
      _ = System.IO.Packaging.PackUriHelper.UriSchemePack; // WPF reads pack:// only once PackUriHelper has registered the scheme.
      // OnLoad reads the whole image now, so no stream into the pack stays open after Create
      // returns.
      var image = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(uri, UriKind.Absolute),
          System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
      // Freezing makes the image read-only and usable from any thread; each read of Icon or Logo
      // creates and freezes a new one.
      image.Freeze();
      return image;
    }
    catch (Exception e) when (e is System.IO.IOException or UriFormatException or NotSupportedException or InvalidOperationException or System.Reflection.TargetInvocationException)
    {
      // Only the listed failures become null; any other exception still propagates to the caller.
      return null;
    }
  }
}
