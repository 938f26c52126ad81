using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Analysis;
using BELVEMEX.AI.Lens.Chart;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Lens.Main;

/// <summary>The state behind the LENS window: symbol, timeframe and chart status.</summary>
internal sealed class MainViewModel : ViewModelBase
{
    private readonly LensChartSession _chart;

    /// <summary>How often the open chart is refreshed while the Server is reachable.</summary>
    public static readonly TimeSpan LiveTick = TimeSpan.FromSeconds(2);
    private readonly IMarketDataFetcher _fetcher;
    private readonly string _preferencesPath;
    private readonly string _favoritesPath;
    private string _symbolText;
    private TimeframeChoice _selectedTimeframe;
    private ConnectionState _connection;
    private bool _inKillZone;
    private string _status = string.Empty;
    private string _lastPrice = string.Empty;
    private string _tehranClock = string.Empty;
    private string _killZone = string.Empty;
    private bool _statusIsError;
    private bool _isLoading;
    private bool _started;
    private bool _liveFailed;
    private LensAnalysisViewModel? _analysis;

    public MainViewModel(LensChartSession chart, IMarketDataFetcher fetcher, AboutViewModel about, string preferencesPath)
    {
        _chart = chart ?? throw new ArgumentNullException(nameof(chart));
        _fetcher = fetcher ?? throw new ArgumentNullException(nameof(fetcher));
        About = about ?? throw new ArgumentNullException(nameof(about));
        _preferencesPath = preferencesPath;

        // Read only returns preferences whose interval appears in Timeframes, so the First below
        // cannot throw.
        var preferences = ChartPreferences.Read(preferencesPath);
        _symbolText = preferences.Symbol;
        _selectedTimeframe = Timeframes.First(t => t.Interval == preferences.Interval);
        LoadCommand = new AsyncRelayCommand(_ => LoadAsync(), () => !IsLoading);

        // Favourites live beside the chart preferences file; a relative path is made full first so
        // the directory part is never empty.
        _favoritesPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(preferencesPath))!, FavoriteSymbols.FileName);
        Favorites = new ObservableCollection<string>(FavoriteSymbols.Read(_favoritesPath));
        ToggleFavoriteCommand = new RelayCommand(_ => ToggleFavorite());
        OpenFavoriteCommand = new RelayCommand(symbol => OpenFavorite(symbol as string));
    }

    /// <summary>The symbols the Server currently has data for.</summary>
    public ObservableCollection<string> Symbols { get; } = [];

    /// <summary>The timeframes a chart can show, coarsest ones listed last.</summary>
    public static IReadOnlyList<TimeframeChoice> Timeframes { get; } =
    [
        new("1m", KlineInterval.OneMinute),
        new("3m", KlineInterval.ThreeMinutes),
        new("5m", KlineInterval.FiveMinutes),
        new("10m", KlineInterval.TenMinutes),
        new("15m", KlineInterval.FifteenMinutes),
        new("30m", KlineInterval.ThirtyMinutes),
        new("1h", KlineInterval.OneHour),
        new("2h", KlineInterval.TwoHours),
        new("4h", KlineInterval.FourHours),
        new("1D", KlineInterval.OneDay),
        new("1W", KlineInterval.OneWeek)
    ];

    /// <summary>The licence details shown in the window.</summary>
    public AboutViewModel About { get; }

    /// <summary>The analysis package's session settings, when present.</summary>
    public LensAnalysisViewModel? Analysis { get => _analysis; init => AttachAnalysis(value); }

    /// <summary>
    /// The handler is attached once through the init accessor and never removed, so it lives as
    /// long as the settings object.
    /// </summary>
    private void AttachAnalysis(LensAnalysisViewModel? value)
    {
        _analysis = value;
        if (value is not null)
            value.SessionSettings.PropertyChanged += (_, e) =>
            {
                // Only a timezone change affects the three radio flags; other settings changes are
                // ignored.
                if (e.PropertyName != nameof(SessionVisualSettings.ChartTimezone)) return;
                OnPropertyChanged(nameof(DisplayZoneIsTehran));
                OnPropertyChanged(nameof(DisplayZoneIsUtc));
                OnPropertyChanged(nameof(DisplayZoneIsNewYork));
            };
    }

    /// <summary>Which timezone the chart is displayed in.</summary>
    public bool DisplayZoneIsTehran => Analysis?.SessionSettings.ChartTimezone == "Asia/Tehran";
    public bool DisplayZoneIsUtc => Analysis?.SessionSettings.ChartTimezone == "UTC";
    public bool DisplayZoneIsNewYork => Analysis?.SessionSettings.ChartTimezone == "America/New_York";

    /// <summary>The licensed customer's name.</summary>
    public string Customer => About.Customer;

    /// <summary>The symbol to open, as typed.</summary>
    public string SymbolText
    {
        get => _symbolText;
        set { if (SetProperty(ref _symbolText, value ?? string.Empty)) OnPropertyChanged(nameof(IsFavorite)); }
    }

    /// <summary>The chosen timeframe.</summary>
    public TimeframeChoice SelectedTimeframe
    {
        get => _selectedTimeframe;
        set
        {
            // A null from the binding is ignored, and reloading waits until StartAsync has run so
            // construction and the initial bind do not trigger a fetch.
            if (value is not null && SetProperty(ref _selectedTimeframe, value) && _started)
                _ = LoadAsync();
        }
    }

    /// <summary>The Server's reachability, shown under the window.</summary>
    public ConnectionState Connection { get => _connection; private set { if (SetProperty(ref _connection, value)) OnPropertyChanged(nameof(ConnectionText)); } }

    /// <summary>The symbols pinned on this workstation.</summary>
    public ObservableCollection<string> Favorites { get; }

    /// <summary>The Server's reachability, as the indicator wording shows it.</summary>
    public string ConnectionText => LensStatus.ConnectionText(Connection);

    /// <summary>The Tehran session clock.</summary>
    public string TehranClock { get => _tehranClock; private set => SetProperty(ref _tehranClock, value); }

    /// <summary>The live kill-zone state and name.</summary>
    public string KillZone { get => _killZone; private set => SetProperty(ref _killZone, value); }

    /// <summary>Whether the current time falls in a kill zone.</summary>
    public bool InKillZone { get => _inKillZone; private set => SetProperty(ref _inKillZone, value); }

    /// <summary>Advances the session clocks to the given UTC time.</summary>
    public void UpdateClock(DateTime utc)
    {
        TehranClock = LensStatus.TehranClock(utc);
        var (active, name) = LensStatus.KillZone(utc);
        InKillZone = active;
        KillZone = name;
    }

    /// <summary>Sets the analysis package chart display timezone.</summary>
    public RelayCommand SetDisplayTimeZoneCommand => _setDisplayTimeZone ??= new RelayCommand(
        zone =>
        {
            if (zone is string name && Analysis is not null)
                Analysis.SessionSettings.ChartTimezone = name;
        });
    private RelayCommand? _setDisplayTimeZone;

    /// <summary>Whether the open instrument is pinned on this workstation.</summary>
    public bool IsFavorite => Favorites.Contains(SymbolText.Trim().ToUpperInvariant());

    /// <summary>Pins or unpins the open instrument; pins survive restarts.</summary>
    public RelayCommand ToggleFavoriteCommand { get; }

    /// <summary>Opens the symbol a favourite entry names.</summary>
    public RelayCommand OpenFavoriteCommand { get; }

    private void ToggleFavorite()
    {
        var symbol = SymbolText.Trim().ToUpperInvariant();
        // A blank box has nothing to pin.
        if (symbol.Length == 0) return;

        // Remove doubles as the membership test: a pinned symbol is unpinned, otherwise it is
        // added.
        if (!Favorites.Remove(symbol))
        {
            // While the symbol list is empty, as after a failed StartAsync, any symbol may be
            // pinned because there is nothing to check it against.
            if (Symbols.Count > 0 && !Symbols.Contains(symbol))
            {
                ShowStatus($"{symbol} در فهرست نمادهای سرور نیست.", isError: true);
                return;
            }
            Favorites.Add(symbol);
        }
        FavoriteSymbols.Save(_favoritesPath, Favorites);
        OnPropertyChanged(nameof(IsFavorite));
    }

    private void OpenFavorite(string? symbol)
    {
        // Ignored during a load so a second fetch does not overlap the first.
        if (string.IsNullOrWhiteSpace(symbol) || IsLoading) return;
        SymbolText = symbol!;
       _ = LoadAsync();
    }

    /// <summary>The status line under the chart; <see cref="StatusIsError"/> colours it.</summary>
    public string Status { get => _status; private set => SetProperty(ref _status, value); }
    public bool StatusIsError { get => _statusIsError; private set => SetProperty(ref _statusIsError, value); }

    /// <summary>True while candles are being fetched; the Load button waits for it.</summary>
    public bool IsLoading { get => _isLoading; private set { if (SetProperty(ref _isLoading, value)) LoadCommand.RaiseCanExecuteChanged(); } }

    /// <summary>The close of the newest open candle, when a chart is up.</summary>
    public string LastPrice { get => _lastPrice; private set => SetProperty(ref _lastPrice, value); }

    /// <summary>The Load button.</summary>
    public AsyncRelayCommand LoadCommand { get; }

    /// <summary>Fills the symbol list and opens the stored chart.</summary>
    public async Task StartAsync()
    {
        // Set before the awaits so timeframe changes made during start-up already reload.
        _started = true;
        try
        {
            // Sorted ordinally so the list order does not depend on the current culture.
            foreach (var symbol in (await _fetcher.GetAllSymbolsAsync()).Order(StringComparer.Ordinal))
                Symbols.Add(symbol);
        }
        catch (LensServerException e)
        {
            // A failed symbol fetch leaves Symbols empty, which turns off the server-list check in
            // LoadAsync and ToggleFavorite.
            Connection = ConnectionState.Lost;
            ShowStatus(LensMessages.For(e), isError: true);
        }

        // The chart still opens after a symbol-list failure; ConfigureAwait(true) keeps the
        // continuation on the UI thread that owns the bound properties.
        await LoadAsync().ConfigureAwait(true);
    }

    /// <summary>Shows an error in the status line.</summary>
    public void ShowError(string message) => ShowStatus(message, isError: true);

    /// <summary>Shows a plain notice without an error colour.</summary>
    public void ShowNotice(string message) => ShowStatus(message, isError: false);

    /// <summary>Opens the symbol and timeframe in the box.</summary>
    public async Task LoadAsync()
    {
        // Symbols are compared trimmed and upper-cased everywhere, matching how pins are stored.
        var symbol = SymbolText.Trim().ToUpperInvariant();
        if (symbol.Length == 0)
        {
            ShowStatus("نماد را بنویسید، مثلاً BTCUSDT.", isError: true);
            return;
        }
        // This check applies only when the server list loaded.
        if (Symbols.Count > 0 && !Symbols.Contains(symbol))
        {
            ShowStatus($"{symbol} در فهرست نمادهای سرور نیست.", isError: true);
            return;
        }

        // The timeframe is captured once so a change during the await cannot mix one request's
        // interval with another's label.
        var timeframe = SelectedTimeframe;
        SymbolText = symbol;
        IsLoading = true;
        LastPrice = string.Empty;
        ShowStatus($"در حال بارگذاری {symbol} {timeframe.Label}...", isError: false);
        try
        {
            var outcome = await _chart.LoadAsync(symbol, timeframe.Interval, CancellationToken.None);
            // A superseded load returns silently, leaving status to the newer request, whose own
            // finally also clears IsLoading.
            if (!outcome.IsCurrent) return;
            if (outcome.Error is { } error) { ShowStatus(error, isError: true); return; }

            // Preferences are saved only after a successful load, so a failed symbol is never
            // restored on the next launch.
            new ChartPreferences(symbol, timeframe.Interval).Save(_preferencesPath);

            // Assumes a successful outcome leaves at least one candle in the session; an empty
            // list would throw here and be reported as a connection loss.
            LastPrice = Price(_chart.Candles[^1].Close);
            Connection = ConnectionState.Connected;
            ShowStatus($"{outcome.Candles.ToString("N0", CultureInfo.InvariantCulture)} کندل {symbol} در {timeframe.Label}", isError: false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Connection = ConnectionState.Lost;
            ShowStatus("چارت باز نشد. اتصال اینترنت را بررسی کنید و دوباره «نمایش» را بزنید.", isError: true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>One live-refresh step: re-fetches the open chart's tail.</summary>
    public async Task TickAsync()
    {
        try
        {
            var outcome = await _chart.TickAsync(CancellationToken.None);
            if (outcome.Latest is { } candle)
            {
                LastPrice = Price(candle.Close);
                // The reconnect notice appears only after a live failure and not while a load owns
                // the status line.
                if (_liveFailed && !IsLoading)
                    ShowStatus("اتصال دوباره برقرار شد.", isError: false);
                _liveFailed = false;
                Connection = ConnectionState.Connected;
            }
            else if (outcome.Error is { } error)
            {
                _liveFailed = true;
                Connection = ConnectionState.Lost;
                ShowStatus(error, isError: true);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _liveFailed = true;
            Connection = ConnectionState.Lost;
            ShowStatus("به‌روزرسانی زنده قطع شد؛ خودکار دوباره تلاش می‌شود.", isError: true);
        }
    }

    /// <summary>
    /// Up to ten decimals with trailing zeros dropped: 0.00012300 shows as 0.000123, and 64000.50
    /// as 64000.5.
    /// </summary>
    private static string Price(decimal value) => value.ToString("0.##########", CultureInfo.InvariantCulture);

    /// <summary>
    /// The colour flag is set before the text so the new message never shows in the old colour.
    /// </summary>
    private void ShowStatus(string message, bool isError) { StatusIsError = isError; Status = message; }
}
