using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels
{
    /// <summary>
    /// Scans the watchlist for liquidity-reversal setups on one interval and keeps every result, so
    /// the active filter can be toggled without rescanning.
    /// </summary>
    public class LiquiditySetupScannerViewModel : WatchlistScanViewModelBase<LiquiditySetupScanResult>
    {
        private readonly IMarketDataFetcher _fetcher;
        private readonly Func<LiquidityReversalSettings> _settings;
        private List<LiquiditySetupScanResult> _all = new();

        /// <param name="settings">Read at the start of every scan.</param>
        /// <param name="interval">The interval selected at first; every interval can be chosen.</param>
        public LiquiditySetupScannerViewModel(IMarketDataFetcher fetcher, IEnumerable<string> symbols,
            Func<LiquidityReversalSettings> settings, KlineInterval interval)
            : base(null, "LiquiditySetupScan", "آماده")
        {
            _fetcher = fetcher;
            _settings = settings;
            foreach (var symbol in symbols) Watchlist.Add(symbol);
            Intervals = Enum.GetValues<KlineInterval>();
            _selectedInterval = interval;
        }

        public IReadOnlyList<KlineInterval> Intervals { get; }

        public KlineInterval SelectedInterval
        {
            get => _selectedInterval;
            set => SetProperty(ref _selectedInterval, value);
        }
        private KlineInterval _selectedInterval;

        public bool OnlyActive
        {
            get => _onlyActive;
            // Refilters only when the value actually changes, reusing the last scan held in _all.
            set { if (SetProperty(ref _onlyActive, value)) ShowResults(); }
        }
        private bool _onlyActive;

        protected override async Task<string> RunScanAsync(IReadOnlyList<string> symbols, IProgress<int> progress, System.Threading.CancellationToken ct)
        {
            _all = new();   // cleared with Results, so a stopped or failed scan leaves nothing for OnlyActive to bring back.
            var scanner = new LiquidityReversalScanner(_fetcher, Logger);
            // The settings delegate is called per scan, so edits made between scans take effect on
            // the next run.
            // Results are replaced rather than merged, so symbols missing from this scan
            // disappear.
            _all = (await scanner.ScanAsync(symbols, SelectedInterval, _settings(), 400, 4, progress, ct)).ToList();
            ShowResults();
            int signalCount = _all.Count(r => r.State == LiquidityReversalState.Signal);
            int alertCount = _all.Count(r => r.State == LiquidityReversalState.Alert);
            // A result is counted as an error whenever Error is set, regardless of its State.
            int errorCount = _all.Count(r => r.Error != null);
            return $"کامل شد — {signalCount} سیگنال، {alertCount} هشدار، {errorCount} خطا، {_all.Count} نماد.";
        }

        private void ShowResults()
        {
            Results.Clear();
            // With OnlyActive set, only ranks of 3 or lower pass; a null Rank also passes because
            // a lifted comparison with null is false.
            foreach (var r in _all.Where(r => !OnlyActive || !(r.Rank > 3)))
                Results.Add(r);
        }
    }

    /// <summary>One stage of the potential-chain trail shown in the expand panel.</summary>
    public sealed record LiquiditySetupStageRow(int Number, string Title, string StatusKey, string Detail, bool IsLast)
    {
        /// <summary>Status glyph: ✓, ✕, – or the stage number as a Persian digit.</summary>
        public string Marker => StatusKey switch
        {
            "done" => "✓",
            "fail" => "✕",
            "off" => "–",
            _ => (char)('۱' + Number - 1) + "",
        };
        /// <summary>
        /// A lone dash counts as no detail, matching the placeholder used for empty stages.
        /// </summary>
        public bool HasDetail => !string.IsNullOrWhiteSpace(Detail) && Detail != "—";
    }
}
