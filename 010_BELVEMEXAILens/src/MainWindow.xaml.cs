/*
 * Builds the main chart window and wires the chart page, chart session and view-model together,
 * then drives them from two timers and from messages the page sends back. The constructor creates
 * the page first, the session over it, then the view-model over the session, and subscribes the
 * handlers. OnLoaded prepares the page in a fixed order before the live timer starts. Toolbar
 * handlers open the settings and scanner windows, keeping at most one of each through a field that
 * is cleared when that window closes. Closing the window stops both timers, saves the analysis and
 * shuts down the LMG chart.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Analysis;
using BELVEMEX.AI.Lens.Chart;
using BELVEMEX.AI.Lens.Main;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace BELVEMEX.AI.Lens;

internal partial class MainWindow : Window
{
    /// <summary>The shared logo image every chart embeds.</summary>
    internal const string ChartLogoUri = "pack://application:,,,/BELVEMEX.AI.Enterprise.Ict.Presentation;component/Resources/Images/logo-link.png";

    /// <summary>
    /// Candidate symbols for the market scanner; OnScanMarket keeps only those in the view-model's
    /// symbol list, or all twenty when that list is empty.
    /// </summary>
    public static IReadOnlyList<string> ScanSymbols { get; } = new[]
    {
        "BTCUSDT", "ETHUSDT", "SOLUSDT", "XRPUSDT", "BNBUSDT",
        "DOGEUSDT", "ADAUSDT", "AVAXUSDT", "LINKUSDT", "DOTUSDT",
        "LTCUSDT", "TRXUSDT", "TONUSDT", "SUIUSDT", "NEARUSDT",
        "APTUSDT", "ARBUSDT", "OPUSDT", "BCHUSDT", "ATOMUSDT"
    };

    /// <summary>
    /// Built once in the constructor; every handler below reads the analysis, symbols and error
    /// display through it.
    /// </summary>
    private readonly MainViewModel _viewModel;
    private readonly LensChartSession _chart;
    private readonly WebViewChartPage _page;
    /// <summary>
    /// Not started here: OnLoaded starts it only after the first chart load, so ticks never run
    /// against an empty page.
    /// </summary>
    private readonly DispatcherTimer _live = new() { Interval = MainViewModel.LiveTick };
    private readonly DispatcherTimer _clock = new() { Interval = System.TimeSpan.FromSeconds(1) };
    /// <summary>
    /// The same instance is bound to the settings window, so edits there raise PropertyChanged and
    /// re-place the logo on the chart straight away.
    /// </summary>
    private readonly ChartLogoSettings _logo = ChartLogoSettings.Load();
    /// <summary>
    /// Non-null only while a settings window is open; a second click activates it instead of
    /// opening another.
    /// </summary>
    private Views.AnalysisSettingsWindow? _settings;
    private LiquiditySetupScannerWindow? _scanner;
    /// <summary>
    /// Null when no LMG view-model was passed; every use is guarded for null.
    /// </summary>
    private readonly LensLmgChart? _lmgChart;

    public MainWindow(AboutViewModel about, IMarketDataFetcher fetcher, string lensFolder,
        AnalysisState analysis, LastCandleExtremeSettings lastCandle,
        LiquidityMssGapDebuggerViewModel? lmg = null)
    {
        InitializeComponent();
        _page = new WebViewChartPage(ChartView, Path.Combine(lensFolder, "WebView2"));
        _chart = new LensChartSession(fetcher, _page);
        // The session and page must exist first, because both the view-model and the analysis
        // view-model are built over them.
        _viewModel = new MainViewModel(_chart, fetcher, about, Path.Combine(lensFolder, "chart.json"))
        {
            Analysis = new LensAnalysisViewModel(_chart, _page, fetcher, analysis,
                Path.Combine(lensFolder, "analysis.json"), lastCandle, LastCandleExtremeSettings.SaveAsync,
                ShowText, lmg: lmg),
        };
        // Analysis problems and notices appear in the same header area as the window's own errors.
        _viewModel.Analysis.Problem += _viewModel.ShowError;
        _viewModel.Analysis.Notice += _viewModel.ShowNotice;
        if (lmg is not null)
        {
            _lmgChart = new LensLmgChart(lmg, _chart, _page, fetcher, symbol => MarketOf(fetcher, symbol),
                SwitchTimeframe, _viewModel.ShowError);
        }
        DataContext = _viewModel;
        GrowInnerLists(SidePanel);
        _logo.PropertyChanged += async (_, _) => await PlaceLogoAsync();

        _page.MessageReceived += OnPageMessage;
        _live.Tick += async (_, _) => await _viewModel.TickAsync();
        // Sets the clock once now, so the header is not blank during the first second before the
        // clock timer ticks.
        _viewModel.UpdateClock(System.DateTime.UtcNow);
        _clock.Tick += (_, _) => _viewModel.UpdateClock(System.DateTime.UtcNow);
        _clock.Start();
        Loaded += OnLoaded;
        Closed += (_, _) =>
        {
            // The timers stop before the save, so no tick can run while the window is closing.
            _live.Stop();
            _clock.Stop();
            _viewModel.Analysis.Save();
            _lmgChart?.Shutdown();
        };
    }

    /// <summary>
    /// Scrolls the side panel itself on the wheel, so WebView2 (a native window) never eats it.
    /// </summary>
    private void OnSidePanelWheel(object sender, MouseWheelEventArgs e)
    {
        // Delta is positive when the wheel turns away from the user, so the offset shrinks and the
        // panel scrolls up; a standard notch of 120 moves it by 40 units.
        SidePanelScroll.ScrollToVerticalOffset(SidePanelScroll.VerticalOffset - e.Delta / 3.0);
        // Marks the event handled so it does not travel on to other handlers.
        e.Handled = true;
    }

    /// <summary>
    /// The LMG panel's inner ScrollViewers (levels / debug / timeline) must grow to their content
    /// so the whole panel scrolls in ONE pane; WebView2 (a native window) otherwise eats the wheel.
    /// </summary>
    private static void GrowInnerLists(DependencyObject root)
    {
        // Walks the whole logical tree, including the children of matched lists, so nested lists
        // are grown as well.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            if (child is LmgLevelListControl or System.Windows.Controls.ListBox)
            {
                var element = (FrameworkElement)child;
                // With no height cap and scrollbars disabled, each list takes its full content
                // height and the outer side panel does all the scrolling.
                element.MaxHeight = double.PositiveInfinity;
                ScrollViewer.SetVerticalScrollBarVisibility(element, ScrollBarVisibility.Disabled);
                ScrollViewer.SetHorizontalScrollBarVisibility(element, ScrollBarVisibility.Disabled);
            }
            GrowInnerLists(child);
        }
    }

    /// <summary>The live view-model behind the window.</summary>
    internal MainViewModel ViewModel => _viewModel;

    /// <summary>Pushes the logo's screen placement (position/size/opacity) into chart.html.</summary>
    internal static string LogoPlacementScript(ChartLogoSettings logo) =>
        $"setLogoPlacement({JsonSerializer.Serialize(new { position = logo.PositionKey, size = logo.Size, opacity = logo.Opacity, marginX = logo.MarginX, marginY = logo.MarginY, visible = logo.IsVisible })});";

    private async Task PlaceLogoAsync()
    {
        try
        {
            // Sends every placement value in one call; the JSON object keys must match what
            // setLogoPlacement reads in chart.html.
            await _page.RunAsync(LogoPlacementScript(_logo));
        }
        catch (System.Exception error) when (error is not System.OutOfMemoryException)
        {
            // Logo placement is cosmetic; a handler that is not up yet must not throw.
        }
    }

    /// <summary>The lens logo as a data-URI script for chart.html, or null when the resource is missing.</summary>
    internal static string? ChartLogoScript()
    {
        // The logo is read from an embedded resource and passed inline as base64, so the page
        // loads no separate image file.
        var info = Application.GetResourceStream(new System.Uri(ChartLogoUri));
        if (info is null)
        {
            return null;
        }
        using var bytes = new MemoryStream();
        // The resource stream is disposed as soon as it is copied; the base64 string is built from
        // the memory copy.
        using (info.Stream)
        {
            info.Stream.CopyTo(bytes);
        }
        return $"setLogo('data:image/png;base64,{System.Convert.ToBase64String(bytes.ToArray())}');";
    }

    /// <summary>
    /// Order matters: the runtime is probed before the page opens, the page must be open before any
    /// script runs, the watermark and the face go on before any candle, and the logo image is set
    /// before its placement. The live timer starts only after the first load, so ticks never run
    /// against an empty chart.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Without the WebView2 runtime the page cannot open, so the error is shown and the live
        // timer is never started.
        if (WebView2Runtime.InstalledVersion() is null)
        {
            _viewModel.ShowError(WebView2Runtime.MissingMessage);
            return;
        }
        // OpenAsync returns an error text on failure and null on success; on failure the method
        // stops before any script runs.
        if (await _page.OpenAsync() is { } error)
        {
            _viewModel.ShowError(error);
            return;
        }
        await _page.RunAsync(LensWatermark.Script(_viewModel.About.Customer, _viewModel.About.LicenseId));
        if (Views.LensFont.ChartPageScript() is { } face)
        {
            await _page.RunAsync(face);
        }
        var logo = ChartLogoScript();
        if (logo is not null)
        {
            await _page.RunAsync(logo);
        }
        // Placement runs after setLogo, so the page already has the image when it is positioned.
        await PlaceLogoAsync();
        // StartAsync fills the symbol list, then opens the stored chart.
        await _viewModel.StartAsync();
        // Starting only here means any early return above leaves live updates off.
        _live.Start();
    }

    /// <summary>The chart asks for more candles as the trader scrolls into history.</summary>
    private async void OnPageMessage(ChartMessage message)
    {
        // The handler is async void, so any exception must be caught here; an escaping one could
        // not be awaited or caught by the caller.
        try
        {
            switch (message.Type)
            {
                case "loadMoreHistory":
                    // History requests carry the edge candle's timestamp and cannot be cancelled.
                    await _chart.LoadOlderAsync(message.Timestamp, CancellationToken.None);
                    break;
                case "loadNewerHistory":
                    await _chart.LoadNewerAsync(message.Timestamp, CancellationToken.None);
                    break;
                case "chartError" when !string.IsNullOrEmpty(message.Text):
                    _viewModel.ShowError(message.Text);
                    break;
                // The when guard covers both message types, so they are ignored when there is no
                // LMG chart, just like any unlisted type.
                case "liquidityMssGapSelected" or "liquidityMssGapFocus" when _lmgChart is not null:
                    await _lmgChart.OnPageMessageAsync(message);
                    break;
            }
        }
        catch (System.Exception error)
        {
            _viewModel.ShowError("بارگذاری کندل‌های بیشتر نشد: " + error.Message);
        }
    }

    private void OnSettingsClick(object sender, RoutedEventArgs e)
    {
        if (_settings is not null)
        {
            _settings.Activate();
            return;
        }

        // Gets the shared logo settings, so logo edits show on the chart at once.
        _settings = new Views.AnalysisSettingsWindow(_viewModel.Analysis, _logo) { Owner = this };
        _settings.Closed += (_, _) => _settings = null;
        _settings.Show();
    }

    private void OnAboutClick(object sender, RoutedEventArgs e)
    {
        Window window = new Views.AboutWindow(_viewModel.About) { Owner = this };
        window.ShowDialog();
    }

    /// <summary>
    /// The market-wide liquidity/MSS/FVG scanner from ManagementCenter, reading the exact
    /// settings and timeframe the chart analysis itself uses.
    /// </summary>
    private void OnScanMarket(object sender, RoutedEventArgs e)
    {
        if (_scanner is not null)
        {
            _scanner.Activate();
            return;
        }

        // The scanner is given the analysis's current setup settings and interval at opening time.
        var setup = _viewModel.Analysis.LiquiditySetup;
        var listed = _viewModel.Symbols;
        // Example: if the view-model lists only BTCUSDT and ETHUSDT, the scanner gets just those
        // two.
        var symbols = ScanSymbols.Where(symbol => listed.Count == 0 || listed.Contains(symbol)).ToList();
        var scanner = new LiquiditySetupScannerViewModel(_viewModel.Analysis.Fetcher, symbols,
            setup.CurrentLiquiditySetupSettings, setup.CurrentSetupInterval);
        _scanner = new LiquiditySetupScannerWindow(scanner) { Owner = this };
        _scanner.Closed += (_, _) => _scanner = null;
        _scanner.Show();
    }

    /// <summary>
    /// Choosing a saved LMG move repaints the chart: switches to the move's recorded timeframe and
    /// focuses its levels on the window.
    /// </summary>
    private async void OnLmgTimelineChosen(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ListBox { SelectedItem: LiquidityTimelineDisplayItem item } box)
        {
            return;
        }
        // Clearing the selection lets the same move be chosen again; the SelectionChanged raised
        // by clearing has no selected item and returns at the check above.
        box.SelectedItem = null;
        if (_lmgChart is not null && !string.IsNullOrEmpty(item.LevelId))
        {
            await _lmgChart.FocusEventAsync(item.LevelId, item.OccurredAtUtc);
        }
    }

    private void SwitchTimeframe(KlineInterval interval)
    {
        // An interval with no matching timeframe choice leaves the current selection as it is.
        var choice = MainViewModel.Timeframes.FirstOrDefault(choice => choice.Interval == interval);
        if (choice is not null)
        {
            _viewModel.SelectedTimeframe = choice;
        }
    }

    private static async Task<LmgMarket> MarketOf(IMarketDataFetcher fetcher, string symbol)
    {
        // Only this fetcher type can look up an instrument; any other fetcher, or a null answer,
        // gives the fallback market ("Linear", tick 0.01).
        var answer = fetcher is BELVEMEX.AI.Enterprise.MarketData.Client.LensMarketDataFetcher lens
            ? await lens.InstrumentAsync(symbol)
            : null;
        // ToTitleCase turns "linear" into "Linear" but leaves an all-caps word such as "LINEAR"
        // unchanged.
        return answer is null
            ? new LmgMarket("Linear", 0.01m)
            : new LmgMarket(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(answer.Category), answer.TickSize);
    }

    private void ShowText(string title, string text)
    {
        // Shown without blocking, so several text windows can stay open next to the chart.
        var window = new Window
        {
            Title = title,
            Owner = this,
            Width = 760,
            Height = 560,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        // Left-to-right with no wrapping keeps column layouts in the text aligned.
        window.Content = new System.Windows.Controls.TextBox
        {
            Text = text,
            IsReadOnly = true,
            FontFamily = Views.LensFont.Family,
            FontSize = 12.5,
            TextWrapping = TextWrapping.NoWrap,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(10),
            FlowDirection = FlowDirection.LeftToRight,
        };
        window.Show();
    }
}
