using System.Globalization;
using App.OptionPayoff;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace App.Core;

/// <summary>
/// The lab matrix's view-model. Deliberately thin: it reads the analysis the strategy
/// builder has already finished and hands it to <see cref="PayoffCalculator"/>, which
/// builds the table.
/// </summary>
internal sealed class StrategyTableViewModel : ViewModelBase
{
    /// <summary>
    /// Every dependency is taken through the constructor and read again on each rebuild, so the
    /// table always reflects the builder's and chain's current state.
    /// </summary>
    private readonly OptionStrategyBuilderViewModel _builder;
    private readonly OptionChainViewModel _chain;
    private readonly ITsetmcOptionMarketData _data;
    /// <summary>
    /// Injected clock, so tests can pin "today" when expiry columns are computed.
    /// </summary>
    private readonly Func<DateOnly> _today;

    // Defaults: the first display unit, a ±15% range at 100% IV.
    private PnlDisplay _unit = PayoffCalculator.Units[0];
    /// <summary>
    /// Starting range and IV match the middle of their setters' clamped bands, so the first table
    /// needs no clamping.
    /// </summary>
    private double _rangePercent = PayoffCalculator.DefaultRangePercent;
    private double _ivPercent = 100;
    /// <summary>
    /// The placeholder table is replaced by the Rebuild call in the constructor before any view can
    /// read it.
    /// </summary>
    private MatrixTable _table = MatrixTable.Empty("");

    public StrategyTableViewModel(
        OptionStrategyBuilderViewModel builder,
        OptionChainViewModel chain,
        ITsetmcOptionMarketData data,
        Func<DateOnly> today)
    {
        _builder = builder;
        _chain = chain;
        _data = data;
        _today = today;

        // The refresh command ignores its parameter and always rebuilds from current state.
        RefreshCommand = new(_ => Rebuild());
        // Building here lets the window's first render, which it does in its own constructor, find
        // a finished table.
        Rebuild();
    }

    public IReadOnlyList<PnlDisplay> Units => PayoffCalculator.Units;

    /// <summary>The display unit of the table's values.</summary>
    public PnlDisplay Unit
    {
        get => _unit;
        set
        {
            // A null unit is ignored rather than stored, and an unchanged unit skips the rebuild.
            if (value is null || !SetProperty(ref _unit, value))
            {
                return;
            }

            Rebuild();
        }
    }

    /// <summary>The ± range, in percent, rounded and kept between 5 and 50.</summary>
    public double RangePercent
    {
        get => _rangePercent;
        set
        {
            // Rounded, then clamped. For example, 12.4 becomes 12, 3 becomes 5 and 80 becomes 50.
            // An input that lands on the stored value raises nothing and does not rebuild.
            if (!SetProperty(ref _rangePercent, Math.Clamp(Math.Round(value), 5, 50)))
            {
                return;
            }

            // RangeText is derived from the range, so it needs its own change notice.
            OnPropertyChanged(nameof(RangeText));
            Rebuild();
        }
    }

    public string RangeText => "±" + _rangePercent.ToString("0", CultureInfo.InvariantCulture) + "٪";

    /// <summary>The IV assumed for the projection, as an annual percentage in steps of 5.</summary>
    public double IvPercent
    {
        get => _ivPercent;
        set
        {
            // Snapped to the nearest multiple of 5, then clamped to 50–200. For example, 112 gives
            // round(22.4)·5 = 110 and 30 gives 50.
            if (!SetProperty(ref _ivPercent, Math.Clamp(Math.Round(value / 5) * 5, 50, 200)))
            {
                return;
            }

            OnPropertyChanged(nameof(IvText));
            Rebuild();
        }
    }

    /// <summary>
    /// Shown as a fraction: 100 displays as 1 and 125 as 1.25.
    /// </summary>
    public string IvText => "نوسان " + (_ivPercent / 100).ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>The finished table — or an empty one when there is nothing to analyse.</summary>
    public MatrixTable Table
    {
        get => _table;
        private set => SetProperty(ref _table, value);
    }

    /// <summary>The strategy's title line, as the builder shows it.</summary>
    public string StrategyText => _builder.WorkspaceTitleText;

    /// <summary>The money unit the table's values are expressed in.</summary>
    public string MoneyUnit => _chain.AnalysisMoneyUnit ?? MatrixTable.MoneyUnit;

    /// <summary>
    /// The risk-free rate of the last valid pricing answer, as a fraction.
    /// Null when it is unknown.
    /// </summary>
    public double? Rate
    {
        get
        {
            TsetmcAnswerInfo? info = _data.LastAnswer;
            // The rate is offered only when the last answer is marked valid for pricing and
            // carries a rate.
            return info is { PricingValid: true, RiskFreeRate: decimal rate } ? (double)rate : null;
        }
    }

    /// <summary>The help card's sections, recomposed for the current underlying.</summary>
    public IReadOnlyList<HelpSection> HelpSections =>
        HelpBuilder.Build(_chain.SelectedUnderlying, MoneyUnit, Rate, _builder.ContractSize);

    public RelayCommand RefreshCommand { get; }

    public event Action? TableChanged;

    /// <summary>
    /// Runs on every input change. The derived texts and TableChanged follow the new table, so
    /// listeners never see a stale one.
    /// </summary>
    public void Rebuild()
    {
        // Licence gate: when the matrix gate refuses, the table shows its explicit
        // empty state instead of projecting payoffs.
        Table = FeatureGates.IsMatrixBlocked()
            ? PayoffCalculator.BuildPayoffChart(
                _builder.Workspace,
                _builder.Metrics,
                _today(),
                _unit,
                _rangePercent,
                _ivPercent / 100,
                Rate ?? 0,
                MoneyUnit,
                TsetmcJalali.Format(_today()),
                _builder.FeePolicy)
            : MatrixTable.Empty(MatrixTable.PricingUnavailableCaption);
        // These values come from other objects and change without a setter here, so they are
        // re-announced on every rebuild.
        OnPropertiesChanged(nameof(StrategyText), nameof(MoneyUnit), nameof(Rate));
        // The window redraws its canvas on this event, because the canvas is built in code rather
        // than bound.
        TableChanged?.Invoke();
    }
}
