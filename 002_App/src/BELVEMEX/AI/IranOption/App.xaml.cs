/*
 * Opens the option desk only after licence activation succeeds: the stored licence is tried first,
 * then a start window, and the process shuts down unless the result carries both a licence and a
 * session. On success it builds the market-data feed, the desk view model and the main window. It
 * then starts a licence monitor and a watch on the licence file, and either one can close the
 * window with a message. The session, monitor and watch sit in fields so that OnExit and Close can
 * dispose them.
 */
using System.IO;
using System.Windows;
using App.Core;
using App.OptionPayoff;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Connection;
using BELVEMEX.AI.Lens.Views;
using BELVEMEX.AI.Licensing;
using Localization;
using MemoryUtilities;

namespace BELVEMEX.AI.IranOption;

public partial class App : Application
{
    private FileWatch? _watch;
    private LensSessionClient? _session;
    private LicenseMonitor? _monitor;

    /// <summary>
    /// The saved theme is applied before any window is created.
    /// </summary>
    public App() => ThemeManager.SetTheme(DeskSettings.Load(AppConstants.Folder).LightTheme);

    /// <summary>
    /// Lens's licence flow for IranOption: the stored licence is activated first, else the start
    /// window asks for one. Only a successful activation opens the desk.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        // Without this, closing the start dialog would end the app, because no main window exists
        // yet; it switches to closing with the main window once that window is built.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        LensFont.Enforce();
        TextBlockWatcher.EnsureRegistered();
        SealGuard.EnsureSealStarted();
        var app = AppConstants.Descriptor;
        var server = new HttpClient(LensTls.CreateHttpHandler())
        {
            BaseAddress = ResolveServerUri(Environment.GetEnvironmentVariable(app.ServerVariable)),
        };
        var anchor = CngDeviceAnchor.OpenOrCreate();
        var store = LensLicenseStore.ForProduct(app.Product);
        var activation = new LensActivation(anchor, HardwareIds.Hash(HardwareCollector.Collect()), server,
            LicenseAuthority.ProductionPublicKey, LensServerAuthority.PublicKey, AppConstants.Version,
            new TrustedClock(anchor, LensClockStores.ForCurrentUser(app.Product)), store, app);

        // With no stored licence the result stays null, so the start window opens with no message.
        ActivationResult? result = activation.StoredLicense is { } stored
            ? await activation.ActivateAsync(stored, CancellationToken.None)
            : null;
        if (result is not { Succeeded: true })
        {
            var start = new StartWindow(new ActivationViewModel(activation, Clipboard.SetText, result?.Message));
            ((ActivationViewModel)start.DataContext).Activated += accepted => { result = accepted; start.Close(); };
            WindowSetup.ThemeWindow(start);
            start.ShowDialog();
        }
        // Any result short of success with both a licence and a session shuts down, including a
        // dialog closed without activating.
        if (result is not { Succeeded: true, License: { } license, Session: { } session })
        {
            Shutdown();
            return;
        }

        _session = session;
        string text = store.Read() ?? string.Empty;
        // The expiry is read on each call from the session's latest grant, so it becomes null once
        // Close or OnExit clears the session.
        LicenseInfo.Current = new LicenseInfo(text, LicenseAuthority.ProductionPublicKey, LensServerAuthority.PublicKey,
            () => _session?.LastGrant?.Grant.ExpiresUtc);
        var about = AboutViewModel.FromActivation(activation, license);

        // Market data: TSETMC, or its public routes at the origin the data variable names.
        var http = new HttpClient();
        // Only an absolute address counts as an origin; a blank, relative or missing value leaves
        // it null and the fetch route uses its own base.
        Uri? origin = Uri.TryCreate(Environment.GetEnvironmentVariable(AppConstants.DataSourceVariable)?.Trim(), UriKind.Absolute, out var named) ? named : null;
        // With an origin, the venue base keeps only its path, and that path replaces the origin's
        // path on the origin's scheme and host.
        var data = new TsetmcLocalOptionMarketData(new TsetmcDirectFetchRoute(http, TimeProvider.System, baseUrl:
            origin is null ? null : new Uri(origin, new Uri(TsetmcVenue.OptionMarketWatchBase).AbsolutePath).ToString()))
        {
            FailureBackoff = AppConstants.FailureBackoff,
            // Each side priced: sold legs are marked from the bid IV (LegGreeksUpdater).
            Pricing = IranOptionPricingSettings.Default with { PriceEachSide = true },
        };
        var desk = new OptionDeskViewModel(data, DeskSettings.Load(AppConstants.Folder), about.LicenseId, TimeProvider.System,
            new TsetmcHistorySource(http, TimeProvider.System, origin));
        desk.Strategy.ClipboardWriter = Clipboard.SetText;
        desk.Strategy.ClipboardReader = Clipboard.GetText;
        var main = new MainWindow(desk, about);
        MainWindow = main;
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        // A licence that fails the local check maps to a status code (an unavailable clock reports
        // reversed validity, and unknown statuses report a bad signature); a valid one also
        // refreshes the session, and a null return means the licence passed.
        _monitor = new LicenseMonitor(text, async (licence, ct) =>
        {
            LicenseCheck check = activation.CheckHere(licence);
            if (!check.IsValid)
                return check.Status switch
                {
                    LicenseStatus.Expired => LicenseStatusCodes.LicenseExpired,
                    LicenseStatus.ClockUnavailable => LicenseStatusCodes.ValidityReversed,
                    LicenseStatus.NoAuthority => LicenseStatusCodes.AuthorityKeyMismatch,
                    _ => LicenseStatusCodes.SignatureInvalid,
                };
            await session.CurrentAsync(ct);
            return null;
        });
        // The Locked event is marshalled to the UI thread before the window is closed.
        _monitor.Locked += reason => Dispatcher.BeginInvoke(() => Close(main, reason));
        _monitor.Start();
        // A licence file changed on disk is checked again; one that no longer passes closes the desk.
        _watch = new FileWatch(store.FilePath, () => Dispatcher.BeginInvoke(() =>
        {
            // The null check stops a change event that is already queued from closing the desk
            // again after Close has disposed the watch.
            if (activation.CheckHere(store.Read()) is { IsValid: false } refused && _watch is not null) Close(main, refused.Message);
        }));
        main.Show();
    }

    private static void Show(string message) => MessageDialogs.ShowMessage(message, AppConstants.Descriptor.DisplayName);

    protected override void OnExit(ExitEventArgs e)
    {
        _watch?.Dispose();
        _monitor?.Dispose();
        _session?.Dispose();
        base.OnExit(e);
    }
    internal static Uri ResolveServerUri(string? overrideValue)
    {
        // A parseable absolute address that is not https falls back to the default server; a blank
        // or unparseable value is passed on to Server, which falls back to the default.
        if (Uri.TryCreate(overrideValue?.Trim(), UriKind.Absolute, out var configured) && configured.Scheme != Uri.UriSchemeHttps)
            return AppConstants.Descriptor.DefaultServer;
        return AppConstants.Descriptor.Server(overrideValue);
    }

    /// <summary>
    /// The watch and session are released before the message shows, so nothing else reacts while it
    /// is open; the monitor is left for OnExit.
    /// </summary>
    private void Close(Window window, string message)
    { _watch?.Dispose(); _watch = null; _session?.Dispose(); _session = null; Show(message); window.Close(); }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        try
        {
            Directory.CreateDirectory(AppConstants.Folder);
            // Each failure appends one timestamped entry with the exception type, message and
            // stack trace; I/O and access errors are ignored so that logging cannot raise a second
            // failure.
            File.AppendAllText(Path.Combine(AppConstants.Folder, StringTable.StringEntry032()), $"{DateTimeOffset.UtcNow:O}  {e.Exception.GetType().Name}  {e.Exception.Message}{Environment.NewLine}{e.Exception.StackTrace}{Environment.NewLine}");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
        MessageDialogs.ShowMessage(StringTable.StringEntry036() + e.Exception.Message, AppConstants.Descriptor.DisplayName, MainWindow);
        // Marking the exception handled keeps the app running after the message.
        e.Handled = true;
    }
}
