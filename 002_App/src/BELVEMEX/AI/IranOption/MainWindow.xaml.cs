/*
 * Holds the window's timers and cancellation source, along with handlers that throttle periodic
 * refresh, switch theme with an optional restart, and open full-screen chart windows from payoff
 * charts. Margin card and margin rows are built lazily on first read and refreshed whenever the
 * chain's analysis unit changes. Chart hovers and rails are attached once the child templates
 * exist, and a double-clicked grid cell is traced back to its strike row and column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using App.Core;
using App.OptionPayoff;
using Localization;
using BELVEMEX.AI.IranOption.Matrix;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using BELVEMEX.AI.Lens.Views;

namespace BELVEMEX.AI.IranOption;

internal partial class MainWindow : Window
{
    /// <summary>
    /// Interval of the aging timer; the full refresh is paced separately by Desk.RefreshInterval.
    /// </summary>
    public static readonly TimeSpan RefreshEvery = TimeSpan.FromSeconds(30);

    private readonly DispatcherTimer _ages;
    private readonly DispatcherTimer _clock;
    private readonly CancellationTokenSource _cts = new();

    private void OpenMatrix()
    {
        LabMatrixWindow.ShowMatrix(this, Desk.CreateStrategyTable());
    }

    private string GetAnalysisMoneyUnit()
    {
        // A null unit becomes an empty string, so chart, hover and margin consumers always receive
        // a string.
        return Desk.Chain.AnalysisMoneyUnit ?? string.Empty;
    }

    private void AttachChartClicks()
    {
        // Strategy charts open the strategy full-screen window and radar charts the radar one.
        foreach (OptionPayoffChart strategyChart in WatermarkOverlay.FindPayoffCharts(StrategyView))
        {
            ChartClickHelper.AttachClickHandlers(strategyChart, OpenStrategyHover);
        }

        foreach (OptionPayoffChart radarChart in WatermarkOverlay.FindPayoffCharts(RadarView))
        {
            ChartClickHelper.AttachClickHandlers(radarChart, OpenRadarHover);
        }
    }

    internal FullScreenChartWindow? CreateStrategyHoverWindow()
    {
        // Returns null when the strategy view has no payoff chart, and the workspace is passed as
        // a lambda so the window reads the current workspace rather than the one at creation.
        OptionPayoffChart? optionPayoffChart = WatermarkOverlay.FindPayoffCharts(StrategyView).FirstOrDefault();
        if (optionPayoffChart == null)
        {
            return null;
        }

        return new FullScreenChartWindow(optionPayoffChart, OptionTextLocalizer.Translate(StringTable.StringEntry043()), new Binding(StringTable.StringEntry044())
        {
            Source = Desk.Strategy
        }, () => Desk.Strategy.Workspace, Desk.Returns, GetAnalysisMoneyUnit, _about.Customer, _about.LicenseId);
    }

    internal FullScreenChartWindow? CreateRadarHoverWindow()
    {
        OptionPayoffChart? optionPayoffChart = WatermarkOverlay.FindPayoffCharts(RadarView).FirstOrDefault();
        if (optionPayoffChart == null)
        {
            return null;
        }

        // With no selected candidate there is nothing to show, so no window is created.
        CandidateRowView? selected = Desk.Radar.Selected;
        if (selected == null)
        {
            return null;
        }

        // This subtitle is a fixed string built now, so it won't follow later selection changes,
        // unlike the strategy window's path binding.
        return new FullScreenChartWindow(optionPayoffChart, selected.Name, new Binding
        {
            Source = selected.Legs + " " + selected.Expiry
        }, () => Desk.Radar.SelectedWorkspace, Desk.Returns, GetAnalysisMoneyUnit, _about.Customer, _about.LicenseId);
    }

    private void ShowHoverWindow(FullScreenChartWindow? window)
    {
        // Nothing is shown for a missing window or while the main window is hidden.
        if (window == null || !IsVisible)
        {
            return;
        }

        // The owner must be set before Show so the window stays above the main window and closes
        // with it.
        window.Owner = this;
        WindowSetup.ThemeWindow(window);
        window.Show();
        window.Activate();
    }

    internal void ApplyNarrowLayout(bool narrow)
    {
        OptionStrategyViewHelpers.SetLegsPanelCollapsed(StrategyView, narrow);
        NarrowStrategyStrip.Visibility = (narrow ? Visibility.Visible : Visibility.Collapsed);
    }

    private void ColumnsButton_Click(object sender, RoutedEventArgs e)
    {
        ColumnsPopup.IsOpen = !ColumnsPopup.IsOpen;
    }

    private void ResetColumns_Click(object sender, RoutedEventArgs e)
    {
        Columns.ApplyColumnState();
    }

    private async void RefreshTick()
    {
        Desk.RefreshClock();
        // Runs every second: the clock text always updates, but a refresh is skipped while one is
        // running, while the chain is loading, or until RefreshInterval has passed since the last
        // one.
        if (_refreshing || DateTime.UtcNow - _lastRefresh < Desk.RefreshInterval || Desk.Chain.IsLoading)
        {
            return;
        }

        _refreshing = true;
        _lastRefresh = DateTime.UtcNow;
        try
        {
            await Desk.RefreshAllAsync(_cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            _refreshing = false;
            // Reset on completion, so the interval is measured from when the refresh finished;
            // with a 30 s interval, a refresh ending at t=5 s allows the next one no earlier than
            // t=35 s.
            _lastRefresh = DateTime.UtcNow;
        }
    }

    private void ScheduleCenterOnAtm()
    {
        // Background priority lets pending layout and data binding finish before the grid is
        // scrolled.
        base.Dispatcher.BeginInvoke(new Action(CenterOnAtm), DispatcherPriority.Background);
    }

    internal static string GetThemeLabel(bool light)
    {
        return (light ? StringTable.StringEntry047() : StringTable.StringEntry046()) + ThemeManager.ResolveThemeKey(!light);
    }

    private void ThemeSwitch_Click(object sender, RoutedEventArgs e)
    {
        // The preference is saved before asking, so it persists whether or not the user restarts
        // now.
        bool light = !ThemeManager.IsLight;
        Desk.Settings.SetLightTheme(light);
        if (!MessageDialogs.ShowChoice(ThemeManager.ResolveThemeKey(light) + StringTable.StringEntry048(), StringTable.StringEntry049(), StringTable.StringEntry050(), StringTable.StringEntry051(), this))
        {
            // With the restart declined, only the tooltip changes and the new theme waits for the
            // next launch.
            ThemeSwitch.ToolTip = StringTable.StringEntry052() + ThemeManager.ResolveThemeKey(light) + StringTable.StringEntry053();
            return;
        }

        try
        {
            // A new instance of the same executable starts before this one shuts down; if starting
            // fails, a message is shown and the window stays open.
            Process.Start(new ProcessStartInfo(Environment.ProcessPath!)
            {
                UseShellExecute = false
            });
            Application.Current.Shutdown();
        }
        catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException)
        {
            MessageDialogs.ShowMessage(StringTable.StringEntry054() + ex.Message + StringTable.StringEntry055(), StringTable.StringEntry049(), this);
        }
    }

    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
        AboutWindow aboutWindow = new AboutWindow(_about)
        {
            Owner = this
        };
        WindowSetup.ThemeWindow(aboutWindow);
        aboutWindow.ShowDialog();
    }

    private async void LoadLabChain()
    {
        // Volatility loads first and edit averages only after it, one after the other.
        try
        {
            await Desk.LabChain.LoadVolatilityAsync(_cts.Token);
            await RefreshChainEditsAsync();
        }
        catch (OperationCanceledException)
        {
        }
    }

    internal (OptionStrikeRow, bool)? FindStrikeRow(DependencyObject? source)
    {
        // Walks up from the clicked element to the first grid cell bound to an OptionStrikeRow and
        // decides there, so nesting inside a cell doesn't matter.
        for (DependencyObject? current = source; current != null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is DataGridCell cell && cell.Column != null && cell.DataContext is OptionStrikeRow row)
            {
                string? key = Columns.Choices.FirstOrDefault(choice => choice.Column == cell.Column)?.Key;
                if (key == StringTable.StringEntry041())
                {
                    return (row, true);
                }

                if (key == StringTable.StringEntry042())
                {
                    return (row, false);
                }

                // A strike cell in any other column ends the search with no hit.
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Needs the child templates, so it is called from Loaded; reading MarginRows and MarginCard
    /// here is what first builds them.
    /// </summary>
    internal void BindChildViews()
    {
        OptionStrategyViewHelpers.BindStrategyView(StrategyView, Desk.Strategy, Desk.LabChain, OpenMatrix, () => Desk.Chain.AnalysisMoneyUnit ?? string.Empty, MarginRows, Desk.Returns, MarginCard, Desk.Settings);
        OptionStrategyViewHelpers.BindSelectionToFilter(NarrowStrategyList, Desk.Strategy);

        ColumnManager.ApplyCellTheme(ChainLadder);
    }

    internal OptionMarginCard MarginCard
    {
        get
        {
            // The cached card is returned on later reads, so the unit-changed handler below is
            // subscribed only once.
            if (_marginCard != null)
            {
                return _marginCard;
            }

            _marginCard = new OptionMarginCard(Desk.Strategy, Desk.Returns, Desk.MarginModel, () => Desk.Chain.AnalysisMoneyUnit ?? string.Empty);

            Desk.Chain.AnalysisUnitChanged += OnMarginCardUnitChanged;
            return _marginCard;
        }
    }

    internal StrategyRowsController MarginRows
    {
        get
        {
            // Cached like MarginCard, so OnMarginRowsUnitChanged is added to AnalysisUnitChanged
            // once.
            if (_marginRows != null)
            {
                return _marginRows;
            }

            _marginRows = new StrategyRowsController(Desk.Strategy, Desk.Returns, () => Desk.Chain.AnalysisMoneyUnit ?? string.Empty);

            Desk.Chain.AnalysisUnitChanged += OnMarginRowsUnitChanged;
            return _marginRows;
        }
    }

    internal List<PayoffHover> Hovers { get; } = [];

    internal List<OptionPayoffRail> Rails { get; } = [];

    private void AttachHovers()
    {
        foreach (OptionPayoffChart strategyChart in WatermarkOverlay.FindPayoffCharts(StrategyView))
        {
            Hovers.AddRange(PayoffHover.Attach(strategyChart, () => Desk.Strategy.Workspace, Desk.Returns, GetAnalysisMoneyUnit));
            OptionPayoffRail rail = OptionPayoffRail.Attach(strategyChart);
            // The rail may be null or already collected from an earlier chart, and either case is
            // skipped.
            if (rail != null && !Rails.Contains(rail))
            {
                Rails.Add(rail);
            }
        }

        foreach (OptionPayoffChart radarChart in WatermarkOverlay.FindPayoffCharts(RadarView))
        {
            Hovers.AddRange(PayoffHover.Attach(radarChart, () => Desk.Radar.SelectedWorkspace, Desk.Returns, GetAnalysisMoneyUnit));
        }
    }

    private void OnMarginCardUnitChanged(decimal unit)
    {
        // The refresh is queued on the window's dispatcher instead of running inside the
        // unit-change event.
        base.Dispatcher.BeginInvoke(new Action(_marginCard.Refresh));
    }

    private void OnMarginRowsUnitChanged(decimal unit)
    {
        base.Dispatcher.BeginInvoke(new Action(_marginRows.RefreshAll));
    }

    private void OpenStrategyHover()
    {
        ShowHoverWindow(CreateStrategyHoverWindow());
    }

    private void OpenRadarHover()
    {
        ShowHoverWindow(CreateRadarHoverWindow());
    }

    private void CenterOnAtm()
    {
        // The queued callback does nothing unless the window is loaded.
        if (IsLoaded)
        {
            OptionChainScroll.CenterOn(ChainLadder.ChainGrid, Desk.Chain.AtmRow);
        }
    }
}
