/*
 * Main option-desk window. The constructor points each child view at its part of the desk view
 * model, creates two dispatcher timers and defers template-dependent work to the Loaded handler.
 * On load it binds child views, attaches chart clicks, hovers and watermarks, starts both timers,
 * awaits startup data, then loads the lab chain and schedules centering on the at-the-money row.
 * One cancellation source is passed to every async load and cancelled when the window closes, and
 * each handler swallows the resulting OperationCanceledException. Double-clicking a chain cell
 * opens the contract page for that strike.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using App.Core;
using App.OptionPayoff;
using BELVEMEX.AI.Lens.Activation;

namespace BELVEMEX.AI.IranOption;

internal partial class MainWindow : Window
{
    public OptionDeskViewModel Desk { get; }

    /// <summary>
    /// Chain-ladder column preferences.
    /// </summary>
    internal ColumnManager Columns { get; }

    /// <summary>
    /// Set only while RefreshTick awaits a full refresh, so the one-second clock cannot start a
    /// second refresh on top of a running one.
    /// </summary>
    private bool _refreshing;

    /// <summary>
    /// Starts at DateTime.MinValue, so the first eligible clock tick always passes the interval
    /// check.
    /// </summary>
    private DateTime _lastRefresh;

    /// <summary>
    /// Null until the MarginCard property first builds it.
    /// </summary>
    private global::App.Core.OptionMarginCard _marginCard;

    /// <summary>
    /// Null until the MarginRows property first builds it.
    /// </summary>
    private global::App.Core.StrategyRowsController _marginRows;

    private readonly AboutViewModel _about;

    public MainWindow(OptionDeskViewModel desk, AboutViewModel about)
    {
        InitializeComponent();
        Desk = desk;
        _about = about;
        Title = AppConstants.Descriptor.DisplayName;
        // Built before the column list is bound, since ColumnList and FindStrikeRow both read
        // Columns.Choices.
        Columns = ColumnManager.Create(ChainLadder.ChainGrid, desk.LabChain, desk.Settings);

        DataContext = desk;
        DeskHeader.DataContext = desk.Header;
        RefreshChoice.DataContext = desk.Refresh;
        ChainLadder.DataContext = desk.Chain;
        ChainLadder.ChainGrid.ItemsSource = desk.Chain.Strikes;
        ContractView.DataContext = desk.ContractPage;
        StrategyView.DataContext = desk.Strategy;
        NarrowStrategyList.DataContext = desk.Strategy;
        NarrowStrategyList.ItemsSource = desk.Strategy.FilteredStrategies;
        // Two-way, so picking in the narrow list sets SelectedStrategy and a selection made
        // elsewhere shows here.
        NarrowStrategyList.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty,
            new Binding(nameof(desk.Strategy.SelectedStrategy)) { Mode = BindingMode.TwoWay });
        RadarView.DataContext = desk.Radar;
        ColumnList.ItemsSource = Columns.Choices;
        ThemeSwitch.Content = GetThemeLabel(ThemeManager.IsLight);
        ThemeSwitch.ToolTip = ThemeSwitchTip;
        ChainLadder.ChainMouseDoubleClick += StrikeCell_Click;
        desk.Radar.LabRequested += () => Tabs.SelectedItem = StrategyTab;
        WindowSetup.ThemeWindow(this);

        // _ages ticks every RefreshEvery (30 s) to age the displayed data, while _clock ticks
        // every second and only lets RefreshTick decide whether a full refresh is due.
        _ages = new DispatcherTimer { Interval = RefreshEvery };
        _ages.Tick += (_, _) => Desk.TickAges();
        _clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _clock.Tick += (_, _) => RefreshTick();
        SizeChanged += (_, e) => ApplyNarrowLayout(e.NewSize.Width < OptionStrategyViewHelpers.NarrowWidth);
        // Cancelling here ends in-flight loads, and stopping the timers keeps ticks from reaching
        // a closed window.
        Closed += (_, _) => { _cts.Cancel(); _ages.Stop(); _clock.Stop(); };
        Loaded += async (_, _) =>
        {
            // The child views' templates exist once the window has loaded.
            BindChildViews();
            AttachChartClicks();
            AttachHovers();
            WatermarkOverlay.AttachWatermarks(this, _about.Customer, _about.LicenseId);
            _ages.Start();
            _clock.Start();
            try
            {
                await Desk.LoadStartupAsync(_cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            // Still runs after a cancelled startup load; its own loads then see the cancelled
            // token and end quietly.
            LoadLabChain();
            ScheduleCenterOnAtm();
        };
    }

    internal const string ThemeSwitchTip = "تم برنامه؛ انتخاب ذخیره می\u200Cشود و با باز شدن دوبارهٔ برنامه اعمال می\u200Cشود.";

    private async void StrikeCell_Click(object sender, MouseButtonEventArgs e)
    {
        // Only cells in the two strike-side columns recognised by FindStrikeRow open a contract,
        // and any other click does nothing.
        if (FindStrikeRow(e.OriginalSource as DependencyObject) is not { } hit)
        {
            return;
        }

        try
        {
            await Desk.ContractPage.OpenAsync(hit.Item1, hit.Item2, _cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task RefreshChainEditsAsync()
    {
        // Average values are fetched only when at least one column whose key ends in "Edit" is
        // visible, so hidden edit columns cost no load.
        if (!Columns.Choices.Any(k => k.Key.EndsWith("Edit", StringComparison.Ordinal) && k.IsVisible))
        {
            return;
        }

        try
        {
            await Desk.LabChain.LoadAverageValuesAsync(_cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
    }
}
