/*
 * Starts Lens. It claims a single instance and builds the HTTP client, device anchor, hardware
 * hash, trusted clock and activation. It then tries the stored licence and falls back to the start
 * window. With a session it builds the market fetcher, the LMG view model and the main window with
 * the saved analysis state. Any exception on the way shows a message box and shuts the app down,
 * and OnExit disposes the session and then the instance claim.
 */
using System.Windows;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Analysis;
using BELVEMEX.AI.Lens.Connection;
using BELVEMEX.AI.Lens.Views;
using BELVEMEX.AI.Licensing;
using BELVEMEX.AI.Licensing.Desktop;

namespace BELVEMEX.AI.Lens;

/// <summary>Lens's start: one copy, the licence (stored first, else the start window), then the chart window.</summary>
public partial class App : Application
{
    private LensSingleInstance? _copy;
    private LensSessionClient? _session;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // A null claim means another copy holds it, so this one shows a notice and ends.
        _copy = LensSingleInstance.TryClaim();
        if (_copy is null)
        {
            LensSingleInstance.ShowOtherCopy(LicensedApp.Lens.DisplayName);
            Shutdown();
            return;
        }
        try
        {
            LensFont.Enforce();
            var server = LensApp.Server(Environment.GetEnvironmentVariable(LensApp.ServerVariable));
            var http = new HttpClient(LensTls.CreateHttpHandler()) { BaseAddress = server };
            var anchor = CngDeviceAnchor.OpenOrCreate();
            var hardware = HardwareIds.Hash(HardwareCollector.Collect());
            var clock = new TrustedClock(anchor, LensClockStores.ForCurrentUser());
            var activation = new LensActivation(anchor, hardware, http, LicenseAuthority.ProductionPublicKey,
                LensServerAuthority.PublicKey, LensApp.Version, clock, LensLicenseStore.ForProduct());
            // With no stored licence the result is null and the start window opens without a
            // notice; a stored licence that fails passes its message to the window instead.
            var result = activation.StoredLicense is { } stored
                ? await activation.ActivateAsync(stored, CancellationToken.None)
                : null;
            if (result is not { Succeeded: true })
                result = await AskLicenseAsync(activation, result?.Message);
            // Null comes only from the start window being closed without an accepted licence.
            if (result is null)
            {
                Shutdown();
                return;
            }

            _session = result.Session!;
            var fetcher = new LensMarketDataFetcher(http, _session);
            var lmg = new LiquidityMssGapDebuggerViewModel(new LiquidityMssGapSeedLoader(),
                LensLmgFeedEndpointResolver.CreateFeed(server, _session), new LiquidityStructureSwingSource());
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LensApp.SettingsFolder);
            var window = new MainWindow(AboutViewModel.FromActivation(activation, result.License!), fetcher, folder,
                AnalysisState.Read(Path.Combine(folder, AnalysisState.FileName)), LastCandleExtremeSettings.Load(), lmg);
            MainWindow = window;
            // Set once the chart window exists, so closing that window ends the app even while the
            // scanner or other windows stay open.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }
        catch (Exception error)
        {
            MessageBox.Show(error.Message, LicensedApp.Lens.DisplayName, MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }

    /// <summary>The start window until a licence is accepted; null when it is closed without one.</summary>
    private static Task<ActivationResult?> AskLicenseAsync(LensActivation activation, string? notice)
    {
        // Bridges the window's events into the awaited task; TrySetResult lets the first outcome
        // win, so the Closed event that follows an activation cannot overwrite its result with
        // null.
        var done = new TaskCompletionSource<ActivationResult?>();
        var model = new ActivationViewModel(activation, Clipboard.SetText, notice);
        var window = new StartWindow(model);
        model.Activated += result => { done.TrySetResult(result); window.Close(); };
        window.Closed += (_, _) => done.TrySetResult(null);
        window.Show();
        return done.Task;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _session?.Dispose();
        _copy?.Dispose();
        base.OnExit(e);
    }
}
