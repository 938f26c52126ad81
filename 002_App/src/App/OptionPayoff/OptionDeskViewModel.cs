/*
 * Builds the option desk's screen model by wiring a chain view, strategy builder, scanner, radar,
 * contract page, margin and return models around one shared market-data source, one settings
 * object and one clock. The constructor creates the chain first, and every later part reads it or
 * hooks into it. Delegates hand the strategy builder its stock quotes, titles, estimated curves
 * and leg greeks when it asks for them. A host calls LoadStartupAsync once and then calls
 * RefreshAllAsync, TickAges and RefreshClock on its own timers. Each refresh path re-syncs the
 * risk-free rate from the latest server answer into the strategy builder.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using System.ComponentModel;
namespace App.OptionPayoff
{
    internal sealed class OptionDeskViewModel : ViewModelBase
    {
        private readonly TimeProvider _time;
        private readonly DeskSettings _settings;
        private readonly ITsetmcOptionMarketData _data;
        private string _license;
        /// <summary>
        /// Both time and history are optional. A null clock falls back to the system clock, and a
        /// null history falls back to an empty price history. The history object is also cast to
        /// order-book and daily-bar interfaces, and each cast yields null when it does not
        /// implement that interface.
        /// </summary>
        public OptionDeskViewModel(ITsetmcOptionMarketData data, DeskSettings settings, string license, TimeProvider? time = null, global::MemoryUtilities.IClosePriceProvider? history = null)
        {
            _time = time ?? TimeProvider.System;
            _settings = settings;
            _data = data;
            _license = license;
            // Every child gets this same delegate, so all time-based logic follows the injected
            // TimeProvider.
            Func<DateTime> utcNow = () => _time.GetUtcNow().UtcDateTime;
            Chain = new OptionChainViewModel(data, null, utcNow);
            Strategy = new OptionStrategyBuilderViewModel(Chain, data, null, null);
            Scanner = new OptionScannerViewModel(Chain, data, Strategy, null, () => TehranToday, utcNow);
            // This runs before the figures model and the stock book are built, so it sees the
            // strategy and scanner as they are just after construction.
            OptionViewOnlyDesk.Apply(Strategy, Scanner);
            // The chain's PropertyChanged handler is attached only near the end of the
            // constructor, so copying ShowRial from settings here does not write it back to
            // settings through OnChainChanged.
            Chain.ShowRial = settings.ShowRial;
            LabChain = new OptionChainFiguresModel(Chain, data, history ?? EmptyPriceHistory.Instance, settings, utcNow);
            Strategy.AddStrategies(OptionStrategyCatalog.LabExtras);
            // LabChain must already exist, because its code loader is passed in here.
            StockBook = new OptionStockQuoteSource(history as global::MemoryUtilities.IOrderBookProvider, Chain, LabChain.LoadUnderlyingCodeAsync);
            // These are method groups that run only when called, so the strategy can hold them
            // before StockBook is used.
            Strategy.StockQuoteSource = StockQuote;
            Strategy.StockReasonSource = StockReason;
            Strategy.WorkspaceTitleSource = WorkspaceTitle;
            Strategy.KeepSuggestedStrikesApart = true;
            StockBook.Changed += OnLegChanged;
            Strategy.PropertyChanged += OnStrategyChanged;
            // Seeds the risk-free rate before MarginModel and Returns capture the rate delegate.
            this.SyncChainAnswer();
            Margins = new global::App.Core.ContractPremiumBook();
            // Margin reads the analysis factor, contract size and yesterday's underlying price
            // through delegates, so each call sees the current chain selection.
            MarginModel = new global::App.Core.MarginModel(() => Chain.AnalysisFactor, () => Strategy.ContractSize, RegulatoryYesterday,
                settings.MarginRules, settings.SetMarginRules);
            Returns = new global::App.Core.ReturnsModel(Margins, () => Chain.AnalysisFactor, () => Strategy.ContractSize, () => TehranToday,
                () => Strategy.ProjectionRiskFreeRate, MarginModel);
            Strategy.EstimatedCurveSource = BuildEstimatedCurve;
            Strategy.Pricing = default(OptionExecutionPricing);
            Strategy.StrikeChoiceName = LabChain.JoinLegNames;
            Strategy.LegQuoteHook = (leg, quote) => LegGreeksUpdater.UpdateLegGreeks(leg, quote, Chain.AnalysisUnderlyingPrice,
                Strategy.ProjectionRiskFreeRate, utcNow());
            Favorites = new OptionFavoritesViewModel(Chain, settings);
            Refresh = new RefreshIntervalViewModel(settings, data);
            ContractPage = new OptionContractViewModel(Chain, LabChain, history as global::MemoryUtilities.IOrderBookProvider, history as global::MemoryUtilities.IDailyBarProvider,
                utcNow, MarginModel);
            Radar = new global::App.Core.OptionRadarViewModel(Chain, data, Strategy, () => TehranToday, utcNow, StockBook);
            Header = new OptionChainStatusViewModel(Chain, data);
            Chain.PropertyChanged += OnChainChanged;
            // Must follow the creation of Header, which RefreshClock refreshes.
            this.RefreshClock();
        }
        public OptionChainViewModel Chain { get; }
        public OptionStrategyBuilderViewModel Strategy { get; }
        public OptionScannerViewModel Scanner { get; }
        public OptionChainFiguresModel LabChain { get; }
        public global::App.Core.OptionRadarViewModel Radar { get; }
        public OptionChainStatusViewModel Header { get; }
        
        public OptionFavoritesViewModel Favorites { get; }
        public OptionContractViewModel ContractPage { get; }
        public RefreshIntervalViewModel Refresh { get; }
        public global::App.Core.ContractPremiumBook Margins { get; }
        public global::App.Core.ReturnsModel Returns { get; }
        public global::App.Core.MarginModel MarginModel { get; }
        
        /// <summary>قیمت دیروز دارایی پایهٔ انتخابی از آخرین تصویر داخلی TSETMC (null تا اولین پاسخ سرور).</summary>
        private decimal? RegulatoryYesterday()
        {
            // Reads only when the source is the local market-data type and has a snapshot. It
            // takes the first pair whose underlying name matches the selection. A missing pair, a
            // missing snapshot or a price of zero or less all give null, never 0.
            decimal value = (_data as TsetmcLocalOptionMarketData)?.LastSnapshot?.Pairs
                .FirstOrDefault(item => item.UnderlyingName == Chain.SelectedUnderlying)?.UnderlyingYesterdayPrice ?? 0m;
            return value > 0m ? value : null;
        }
        
        /// <summary>منحنی بازدهی تخمینی تا انقضای نزدیک: بازه‌ای ۲۵٪ پهن‌تر از دامنهٔ پاها و 81 نمونه.</summary>
        private OptionEstimatedCurve? BuildEstimatedCurve(OptionStrategyWorkspace workspace)
            => OptionDeskViewModel.BuildEstimatedCurve(workspace, Strategy.ProjectionRiskFreeRate);
        /// <summary>
        /// Returns null for single-expiry workspaces, for workspaces with no nearest expiry, and
        /// when no strike or underlying price is above zero. Otherwise it spans from 0.75 × the
        /// smallest anchor to 1.25 × the largest. Example: strikes 1000 and 1200 with an underlying
        /// price of 1100 give 750 to 1500 over 81 samples. A result with fewer than two points is
        /// dropped.
        /// </summary>
        internal static OptionEstimatedCurve? BuildEstimatedCurve(OptionStrategyWorkspace workspace, double riskFreeRate)
        {
            if (workspace.IsSingleExpiry
                || OptionCapitalReturns.NearestExpiry(workspace) is not { } expiry)
            {
                return null;
            }
            List<decimal> anchors = (from value in workspace.ActiveLegs.Select(leg => leg.Strike).Append(workspace.UnderlyingPrice)
                       where value > 0m
                       select value).ToList();
            if (anchors.Count == 0) {
                return null;
            }
            decimal low = anchors.Min() * 0.75m;
            decimal high = anchors.Max() * 1.25m;
            IReadOnlyList<OptionPayoffPoint>? points = OptionCapitalReturns.CurveAtNearestExpiry(workspace, low, high, 81, riskFreeRate);
            // The label carries the nearest expiry in Jalali format, and the zero crossings mark
            // the break-even points of the sampled curve.
            return points is not { Count: >= 2 } ? null : new OptionEstimatedCurve(points, OptionCapitalReturns.ZeroCrossings(points), $"تسویه {TsetmcJalali.Format(expiry)}؛");
        }
        public TimeSpan RefreshInterval => _settings.RefreshInterval;
        public object? OptionVolatility => null;
        private string _clock = string.Empty;
        private string _market = string.Empty;
        public string Clock { get => _clock; private set => SetProperty(ref _clock, value); }
        public string Market { get => _market; private set => SetProperty(ref _market, value); }
        public string License { get => _license; set => SetProperty(ref _license, value); }
        /// <summary>تاریخ امروز به وقت تهران.</summary>
        public DateOnly TehranToday => DateOnly.FromDateTime(TehranMarketClock.ToTehran(_time.GetUtcNow().UtcDateTime));
        /// <summary>
        /// Syncs first, so the new table starts from the server's latest risk-free rate.
        /// </summary>
        public global::App.Core.StrategyTableViewModel CreateStrategyTable()
        {
            this.SyncChainAnswer();
            return new global::App.Core.StrategyTableViewModel(Strategy, Chain, _data, () => TehranToday);
        }
        /// <summary>
        /// The rate is adopted only when the last answer exists, is marked pricing-valid and
        /// carries a rate. An equal value is not assigned again.
        /// </summary>
        private void SyncChainAnswer()
        {
            TsetmcAnswerInfo? lastAnswer = _data.LastAnswer;
            if (lastAnswer != null && lastAnswer.PricingValid) {
                decimal? riskFreeRate = lastAnswer.RiskFreeRate;
                if (riskFreeRate.HasValue) {
                    decimal value = riskFreeRate.GetValueOrDefault();
                    if ((double)value != Strategy.ProjectionRiskFreeRate) {
                        Strategy.ProjectionRiskFreeRate = (double)value;
                    }
                }
            }
        }
        public DeskSettings Settings => _settings;
        /// <summary>
        /// بارگذاری اولیه: فهرست دارایی‌ها و زنجیرهٔ نماد آغازین ذخیره‌شده.
        /// </summary>
        public async Task LoadStartupAsync(CancellationToken cancellationToken)
        {
            string text = _settings.StartUnderlying;
            await Chain.LoadIranUnderlyingsAsync(cancellationToken);
            // When the saved underlying is in the loaded list and differs from the current
            // selection, only the selection is changed. In every other case, including an unknown
            // saved symbol, the chain for the current selection is loaded explicitly.
            if (Chain.Underlyings.Contains(text, StringComparer.Ordinal) && text != Chain.SelectedUnderlying){Chain.SelectedUnderlying = text;}else{await Chain.LoadChainAsync(cancellationToken);}
        }
        /// <summary>بروزرسانی با نماد فعال (زنجیره + صفحه قرارداد در صورت باز بودن).</summary>
        public async Task RefreshAllAsync(CancellationToken cancellationToken)
        {
            // The ladder is refreshed first. The contract page and the stock book then refresh
            // only when they are in use: an open page, or a selected strategy with a stock leg.
            await Chain.RefreshLadderSilentAsync(cancellationToken);
            Refresh.OnRefreshTick();
            if (ContractPage.IsOpen){await ContractPage.RefreshAsync(cancellationToken, false);}
            if (Strategy.SelectedStrategy?.Stock != null){await this.RefreshStockBookAsync(cancellationToken);}
        }
        public OptionStockQuoteSource StockBook { get; }
        
        public async Task RefreshStockBookAsync(CancellationToken cancellationToken)
        {
            // A cancellation requested by the caller's token is rethrown. Any other failure is
            // swallowed, so a stock-book error does not stop a refresh cycle or the
            // fire-and-forget call from OnStrategyChanged.
            try {
                await StockBook.RefreshAsync(cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
                throw;
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Only advances age indicators and makes no data request, so it can run on a faster timer
        /// than the refresh cycles.
        /// </summary>
        public void TickAges()
        {
            Chain.TickQuoteAge();
            Scanner.TickSnapshotAge();
        }
        /// <summary>ساعت و وضعیت بازار (تهران) برای سرصفحه.</summary>
        public void RefreshClock()
        {
            // Market status is tested with UTC time, while the displayed date and time are
            // converted to Tehran time. The time uses invariant HH:mm:ss formatting.
            DateTime utcNow = _time.GetUtcNow().UtcDateTime;
            DateTime tehranFromUtc = TehranMarketClock.ToTehran(utcNow);
            Clock = TsetmcJalali.Format(DateOnly.FromDateTime(tehranFromUtc)) + "  " + tehranFromUtc.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + global::Localization.StringTable.Gp();
            Market = TehranMarketClock.IsSessionOpen(utcNow) ? "بازار باز" : "بازار بسته";
            Header.Refresh();
            // Syncing on every clock tick lets a changed server rate reach the strategy builder
            // without waiting for a full refresh.
            this.SyncChainAnswer();
        }
        private OptionStockQuote? StockQuote() => StockBook.GetQuote(this.StockSide());
        private string? StockReason() => StockBook.ExplainMissingQuote(StockSide());
        private string? WorkspaceTitle(OptionStrategyWorkspace workspace) => StrategyMatcher.DescribeStrategy(workspace, Strategy.SelectedStrategy);
        /// <summary>
        /// The selected strategy's stock side comes first, then the workspace's stock side, then
        /// the default OrderSide when neither has a stock leg.
        /// </summary>
        private OrderSide StockSide() => Strategy.SelectedStrategy?.Stock?.Side ?? Strategy.Workspace.Stock?.Side ?? default(OrderSide);
        private void OnLegChanged()
        {
            // The plan is rebuilt only when the selected strategy has a stock leg.
            if (Strategy.SelectedStrategy?.Stock != null)
                Strategy.RebuildPlan();
        }
        private void OnStrategyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedStrategy") {
                if (Strategy.SelectedStrategy?.Stock != null) {
                    // Fire-and-forget with no token, so only RefreshStockBookAsync's own exception
                    // handling applies.
                    _ = RefreshStockBookAsync(CancellationToken.None);
                }
            }
        }
        private void OnChainChanged(object? sender, PropertyChangedEventArgs e)
        {
            string? propertyName = e.PropertyName;
            // Settings are written only for the two watched property names, and not when the
            // selection equals the excluded table entry.
            if ((propertyName == global::Localization.StringTable.eB() || propertyName == global::Localization.StringTable.Gr())
                && Chain.SelectedUnderlying != global::Localization.StringTable.StringEntry329()) {
                _settings.SetUnderlyingAndShowRial(Chain.SelectedUnderlying, Chain.ShowRial);
            }
        }
        /// <summary>
        /// Returns an empty list for any symbol. A single shared instance stands in when no history
        /// is supplied.
        /// </summary>
        private sealed class EmptyPriceHistory : global::MemoryUtilities.IClosePriceProvider
        {
            public Task<IReadOnlyList<(DateOnly, decimal)>> GetClosePricesAsync(string symbol, CancellationToken cancellationToken) => Task.FromResult<IReadOnlyList<(DateOnly, decimal)>>(Array.Empty<(DateOnly, decimal)>());
            public static readonly EmptyPriceHistory Instance = new EmptyPriceHistory();
        }
    }
}
