/*
 * Builds the strategy builder around an option chain: the chain and market-data service are
 * required, while the executor and logger may be null. The constructor stores these, sets default
 * numeric settings, seeds the strategy lists from the catalog, creates the empty slot and leg
 * collections, binds each command to its handler, and subscribes to the chain's quote and
 * analysis-unit events last.
 */
using System.Collections.ObjectModel;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.Library.Services.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;


namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

public sealed partial class OptionStrategyBuilderViewModel : ViewModelBase, IOptionStrikeDragTarget
{
    /// <summary>
    /// The executor may be null: the view-only desk sends nothing. The chain's quote and unit
    /// events drive the builder until Detach.
    /// </summary>
    public OptionStrategyBuilderViewModel(OptionChainViewModel chain, IOptionMarketDataService optionData,
        IMultiLegOptionExecutor? executor = null, IAppLogger? logger = null)
    {
        // Both required dependencies fail fast with ArgumentNullException, so no half-built
        // builder is ever subscribed to chain events.
        _chain = chain ?? throw new ArgumentNullException(nameof(chain));
        _optionData = optionData ?? throw new ArgumentNullException(nameof(optionData));
        _executor = executor;
        _logger = logger;
        _ivMultiplier = 1d;
        _rangePercent = 10d;

        Strategies = new ObservableCollection<OptionStrategyDefinition>(OptionStrategyCatalog.All);
        // FilteredStrategies is a separate copy of the catalog list, so filtering it leaves
        // Strategies intact.
        FilteredStrategies = new ObservableCollection<OptionStrategyDefinition>(Strategies);
        ExpirySlots = [];
        StrikeSlots = [];
        LegRows = [];
        Problems = [];

        AutoSuggestCommand = new RelayCommand(_ => AutoSuggestStrikes());
        SetWidthCommand = new RelayCommand<object>(OnSetWidth);
        // Apply runs asynchronously, and its can-execute check reads CanApply each time the
        // command is queried.
        ApplyCommand = new AsyncRelayCommand(ApplyAsync, () => CanApply);
        OpenLegEditorCommand = new RelayCommand<OptionBuilderLegRow>(OpenLegEditor);
        ToggleLegExcludedCommand = new RelayCommand<OptionBuilderLegRow>(ToggleLegExcluded);
        RemoveLegCommand = new RelayCommand<OptionBuilderLegRow>(RemoveLeg);
        CopyStructureLinkCommand = new RelayCommand(_ => CopyStructureLink());
        LoadStructureLinkCommand = new RelayCommand(_ => LoadStructureLinkFromClipboard());
        ClearWorkspaceCommand = new RelayCommand(_ => ClearWorkspace());
        SetMatrixViewCommand = new RelayCommand<object>(SetMatrixView);

        // Subscribing after every field, collection and command is set means a handler invoked at
        // once finds all of them assigned.
        _chain.QuotesUpdated += OnChainQuotesUpdated;
        _chain.AnalysisUnitChanged += OnAnalysisUnitChanged;
    }
}
