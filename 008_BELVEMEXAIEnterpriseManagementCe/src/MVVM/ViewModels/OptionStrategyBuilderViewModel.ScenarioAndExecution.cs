using System.Globalization;
using System.Threading;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.Library.Services.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// Strategy builder: shapes a multi-leg option structure from the loaded chain, projects its payoff
/// over time and price, and after confirmation sends it through the multi-leg executor.
/// </summary>
public sealed partial class OptionStrategyBuilderViewModel : ViewModelBase, IOptionStrikeDragTarget
{
    private static DateOnly Today => DateOnly.FromDateTime(TehranMarketClock.ToTehran(DateTime.UtcNow));

    // ── time-evaluation scenario ──────────────────────────────────────────────────────

    /// <summary>
    /// Calendar days from today to the LAST leg expiry — the farthest the scenario can reach.
    /// </summary>
    private int DaysToHorizon() => _workspace.ActiveLegs
        .Select(l => l.Expiry).OrderBy(e => e).LastOrDefault() is { DayNumber: > 0 } horizon
            ? Math.Max(0, horizon.DayNumber - Today.DayNumber)
            : 0;

    /// <summary>
    /// Curves of the same structure valued at an intermediate date (scenario / midpoint) — read-only
    /// overlays on the chart. Empty when the payoff is invalid or the scenario date is not before the last expiry.
    /// </summary>
    private IReadOnlyList<OptionCurveOverlay> ScenarioOverlay { get; set; } = [];

    /// <summary>
    /// Recomputes the scenario curves: the chosen date and, when there is room, a midpoint towards
    /// the last expiry, each valued at 48 spot prices.
    /// </summary>
    private void RecomputeScenario()
    {
        // Both outputs are reset first, so every early return leaves no overlays and no caveat.
        ScenarioOverlay = [];
        _scenarioCaveat = null;

        if (_metrics is not { IsPayoffValid: true } metrics || metrics.Curve.Count < 2) { return; }

        var days = DaysToHorizon();
        if (days <= 0) { return; }

        var scenario = (int)Math.Round(ScenarioDays);
        // A scenario on or after the last expiry has no time value left to show, so no overlay is
        // produced.
        if (scenario >= days) { return; }

        var evalDate = Today.AddDays(scenario);
        var prices = metrics.Curve.Select(p => p.Spot).Where(s => s > 0).ToList();
        if (prices.Count < 2) { return; }

        var minSpot = prices.Min();
        var span = prices.Max() - minSpot;
        // A zero span would put all 48 points at the same spot.
        if (span <= 0) { return; }

        var horizon = Today.AddDays(days);
        // The IV label is added only when the multiplier differs from 1 by more than 0.001.
        var ivSuffix = Math.Abs(_ivMultiplier - 1.0) > 0.001 ? $" · IV {IvMultiplierText}" : "";

        // Overlay for one evaluation date, priced through the single projection source. Null when IV / entry is missing (caveat kept when required).
        OptionCurveOverlay? Overlay(DateOnly evalDate, OptionCurveStyle style, bool required, string labelSuffix = "")
        {
            var points = new List<OptionPayoffPoint>(48);
            for (var i = 0; i < 48; i++)
            {
                // Spots are spread evenly over the payoff curve's range. i = 0 gives minSpot and i
                // = 47 gives the maximum, so the 48 points include both ends.
                var spot = minSpot + (span * i / 47m);
                var projection = OptionProjection.Project(_workspace, evalDate, spot, _ivMultiplier, null, _feePolicy, _feeStyle, _projectionRiskFreeRate);
                // A single incomplete point drops the whole curve, so a partial overlay is never
                // drawn.
                if (!projection.IsComplete || projection.Pnl is not { } pnl)
                {
                    if (required)
                    {
                        // Only the required (chosen-date) curve records a caveat. A missing
                        // midpoint curve is skipped silently.
                        _scenarioCaveat = projection.Caveat ?? "برآورد سناریو ناقص ماند — IV، قیمت ورود یا نرخ کارمزد در دسترس نیست.";
                    }
                    return null;
                }
                points.Add(new OptionPayoffPoint(spot, pnl));
            }

            // Days remaining are counted to the last expiry, not to the nearest one.
            var daysLeft = horizon.DayNumber - evalDate.DayNumber;
            return new OptionCurveOverlay($"برآورد · {daysLeft} روز مانده ({OptionSymbol.ToExpDate(evalDate)}){labelSuffix}{ivSuffix}", points, true, style);
        }

        var overlay = Overlay(evalDate, OptionCurveStyle.Solid, true);
        // Without the chosen-date curve, the midpoint curve is not computed either.
        if (overlay is null) { return; }
        var bothDerivations = new List<OptionCurveOverlay> { overlay };

        // Integer midpoint between the scenario day and the horizon. Example: scenario 3 and
        // horizon 10 give 6. With scenario 9 and horizon 10 the result is 9, which equals the
        // scenario, so no midpoint curve is drawn.
        var midHorizon = (scenario + days) / 2;
        if (midHorizon > scenario && midHorizon < days)
        {
            var midOverlay = Overlay(Today.AddDays(midHorizon), OptionCurveStyle.Dashed, false, " (میانی)");
            if (midOverlay is not null) { bothDerivations.Add(midOverlay); }
        }

        ScenarioOverlay = bothDerivations;
    }

    /// <summary>
    /// Rebuilds the time/price matrix over the strikes of the nearest leg expiry.
    /// </summary>
    private void RefreshMatrix()
    {
        if (_metrics is not { IsPayoffValid: true } metrics || _workspace.ActiveLegs.Count == 0 || _workspace.UnderlyingPrice <= 0)
        {
            MatrixData = OptionMatrixPresentation.Empty("برای ماتریس، ساختار معتبر با سررسید در پیش لازم است.");
            return;
        }

        // Strikes of the nearest leg expiry; falls back to every strike of the loaded chain.
        var expiryDate = _workspace.ActiveLegs.Select(l => l.Expiry).OrderBy(e => e).First();
        var chainStrikes = StrikesFor(expiryDate);
        if (chainStrikes.Count == 0)
        {
            chainStrikes = _chain.AnalysisContracts
                .Where(c => c.AnalysisSymbol is not null)
                .Select(c => c.AnalysisSymbol!.Strike).Distinct().OrderBy(s => s)
                .ToList();
        }

        // A fee-adjusted matrix is summarised with the after-fee metrics.
        var model = OptionTimeMatrixBuilder.Build(
            _workspace,
            Today,
            chainStrikes,
            (decimal)_rangePercent,
            18,
            _ivMultiplier,
            null,
            _feePolicy,
            _feeStyle,
            _projectionRiskFreeRate);

        // The after-fee metrics are used only when a fee policy is set and the builder actually
        // adjusted the matrix. If NetOfFees is null, the gross metrics are used.
        var selectedMetrics = _feePolicy is not null && model.IsFeeAdjusted
            ? _metrics?.NetOfFees ?? _metrics
            : _metrics;
        MatrixData = OptionMatrixPresentationBuilder.Build(model, _pnlUnit, selectedMetrics);
    }

    private void SetMatrixView(object? param)
    {
        // Any parameter other than the exact string "table", including null, hides the matrix.
        IsMatrixVisible = string.Equals(param as string, "table", StringComparison.Ordinal);
    }

    // ── live execution ────────────────────────────────────────────────────────────────

    /// <summary>Display name of the active exchange backend.</summary>
    public Func<string>? ExchangeName { get; set; }

    /// <summary>Latest free balance as reported by the venue. Null = never refreshed this session.</summary>
    public Func<decimal?>? FreeBalance { get; set; }

    /// <summary>Re-reads the live balance before the estimate runs, so a number from hours ago cannot answer for now.</summary>
    public Func<CancellationToken, Task>? RefreshFreeBalanceAsync { get; set; }

    /// <summary>When false, no venue margin estimate is made before sending.</summary>
    public bool EstimatesVenueMargin { get; set; }

    /// <summary>The venue margin shortfall message, or null when it fits or no estimate is made.</summary>
    private Task<string?> VenueMarginShortfallAsync(OptionStrategyPlan plan, CancellationToken ct)
    {
        // When estimation is off, nothing is checked here and the plan goes out without a balance
        // check.
        if (!EstimatesVenueMargin)
        {
            return Task.FromResult<string?>(null);
        }
        return OptionDeskHooks.VenueMarginShortfall.Invoke(
            plan, _chain.AnalysisUnderlyingPrice, FreeBalance, RefreshFreeBalanceAsync, FeePolicy?.TakerRate, ct);
    }

    /// <summary>Never send prices shown a minute ago. Waits for a fresh ladder and rebuilds the plan against it.</summary>
    /// <param name="ct">Cancellation</param>
    /// <returns><c>true</c> when a fresh ladder arrived and the plan was rebuilt.</returns>
    private async Task<bool> RefreshQuotesBeforeSendAsync(CancellationToken ct)
    {
        // The flag only records whether QuotesUpdated fired during this refresh. Without it, a
        // silent refresh that returned no ladder would still let the stale plan through.
        var ladderAnswered = false;
        void OnQuotes() => ladderAnswered = true;
        _chain.QuotesUpdated += OnQuotes;
        try
        {
            await _chain.RefreshLadderSilentAsync(ct);
        }
        finally
        {
            // The handler is removed in finally so that a cancelled or failed refresh does not
            // leave it attached to the chain.
            _chain.QuotesUpdated -= OnQuotes;
        }
        if (!ladderAnswered || _chain.AnalysisTickers.Count == 0) { return false; }

        // Extra tickers are cleared so that EnsureTickersAsync loads them again against the fresh
        // ladder.
        _extraTickers.Clear();
        await EnsureTickersAsync(ct);
        if (_isFreeform) { Recompute(); } else { RebuildPlan(); }
        return true;
    }

    /// <summary>
    /// Confirms the structure with the user, re-prices it against a fresh ladder, refuses a worse
    /// price or an unfunded margin, and sends the legs through the multi-leg executor.
    /// </summary>
    public async Task ApplyAsync(CancellationToken cancellationToken = default)
    {
        if (_plan is not { } plan || _metrics is not { } metrics) { return; }
        if (!plan.IsExecutable)
        {
            SetStatus("ساختار قابل اجرا نیست — ایرادهای بالا را برطرف کنید.", "#FFC62828");
            return;
        }

        // Fail closed on a stale or unreadable ladder: orders must be priced off what the
        // desk is actually looking at.
        if (_chain.IsQuoteUnreliable)
        {
            SetStatus($"کوت نردبان {_chain.QuoteAgeText} است — اول «بارگذاری زنجیره» را بزنید و ساختار را با کوت تازه دوباره بچینید، بعد اعمال کنید.", "#FFC62828");
            _logger?.Warning("[OPTION-STRATEGY] اعمال با کوت کهنه/نامعلوم متوقف شد (fail-closed).");
            return;
        }
        // Fail closed again when nobody can walk the user through what the structure would do.
        if (ConfirmAction is null)
        {
            SetStatus("مسیر تأیید وصل نیست — به‌دلیل ایمنی هیچ سفارشی ارسال نشد.", "#FFC62828");
            _logger?.Warning("[OPTION-STRATEGY] ConfirmAction وصل نبود — اجرا متوقف شد (fail-closed).");
            return;
        }
        // A declined confirmation returns without any status change and with nothing sent.
        if (!ConfirmAction(BuildConfirmation(plan, metrics))) { return; }

        IsExecuting = true;
        try
        {
            SetStatus("در حال گرفتن قیمت تازه پیش از ارسال...", "#FF546E7A");
            // The plan and metrics are read again after the refresh, because RebuildPlan or
            // Recompute replaces _plan and _metrics. If the rebuilt plan is not executable,
            // nothing is sent.
            if (!await RefreshQuotesBeforeSendAsync(cancellationToken) || _plan is not { IsExecutable: true } fresh || _metrics is not { } freshMetrics)
            {
                SetStatus("قیمت تازه پیش از ارسال گرفته نشد یا ساختار با قیمت تازه قابل اجرا نیست — هیچ سفارشی نرفت. چند ثانیه بعد دوباره «اعمال ساختار» را بزنید.", "#FFC62828");
                return;
            }
            // Prices can move between the confirmation and the refetch: refuse when the fresh
            // entry cost is worse than the confirmed one beyond the tolerance (a share of the
            // confirmed cost, at least 0.01). A better price goes through.
            var tolerance = Math.Max(Math.Abs(metrics.NetEntryCost) * FreshQuoteWorseTolerance, 0.01m);
            // Refusal applies only when the fresh cost is higher than the confirmed one. Example:
            // a confirmed cost of 50 gives a tolerance of max(50 × 0.02, 0.01) = 1, so a fresh
            // cost of 51.00 still passes and 51.01 is refused. When the confirmed cost is 0, the
            // floor of 0.01 applies.
            if (freshMetrics.NetEntryCost > metrics.NetEntryCost + tolerance)
            {
                SetStatus($"قیمت بعد از تأیید شما بدتر شد (هزینهٔ ورود از {metrics.NetEntryCost.ToString("N2", CultureInfo.InvariantCulture)} به {freshMetrics.NetEntryCost.ToString("N2", CultureInfo.InvariantCulture)}) — هیچ سفارشی نرفت. اعداد تازه را ببینید و دوباره «اعمال ساختار» را بزنید.", "#FFE65100");
                return;
            }
            // From here on, the re-priced plan and metrics replace the confirmed ones. Both the
            // margin check and the executor see the fresh numbers.
            plan = fresh;
            metrics = freshMetrics;

            // Refuse before anything is placed when the estimated venue margin does not fit
            // the free balance.
            if (await VenueMarginShortfallAsync(plan, cancellationToken) is { } shortfall)
            {
                SetStatus(shortfall, "#FFC62828");
                _logger?.Warning("[OPTION-STRATEGY] structure not sent: estimated venue margin exceeds the free balance.");
                return;
            }
        }
        finally
        {
            // IsExecuting is cleared before the second phase sets it again. This keeps each early
            // return in the pre-send checks from leaving the flag set.
            IsExecuting = false;
        }

        IsExecuting = true;
        LastExecution.Clear();
        OnPropertyChanged(nameof(HasExecutionResult));
        SetStatus($"در حال اجرای {plan.Definition.PersianName} — خریدها اول، فروش‌ها بعد از تأیید پرشدن...", "#FF546E7A");

        try
        {
            var progress = new Progress<OptionLegExecution>(leg =>
            {
                LastExecution.Add(leg);
                OnPropertyChanged(nameof(HasExecutionResult));
            });

            // With no executor, this returns inside the try, so the finally still clears
            // IsExecuting. The status stays at the in-progress text.
            if (_executor is null) { return; }

            var result = await _executor.ExecuteAsync(plan, ConvertMetrics(metrics), MultiLegExecutionOptions.Default, progress, cancellationToken);

            LastExecutionResult = result;
            // The final legs replace the ones that progress reported during execution, so the list
            // ends up matching the result exactly.
            LastExecution.Clear();
            foreach (var leg in result.Legs) { LastExecution.Add(leg); }
            OnPropertyChanged(nameof(HasExecutionResult));

            var statusColor = result.Outcome switch
            {
                OptionStrategyExecutionOutcome.Complete => "#FF2E7D32",
                OptionStrategyExecutionOutcome.Aborted => "#FF546E7A",
                OptionStrategyExecutionOutcome.PartialSafe => "#FFE65100",
                _ => "#FFC62828",
            };
            SetStatus(result.Summary, statusColor);

            // Orders were sent — listeners can reconcile their state with the venue.
            if (result.AnythingSent) { StrategyExecuted?.Invoke(); }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            SetStatus("اجرا لغو شد.", "#FFE65100");
        }
        catch (Exception ex)
        {
            _logger?.Error($"[OPTION-STRATEGY] اجرا با خطا افتاد: {ex.Message}", ex);
            SetStatus($"خطا در اجرا: {ex.Message}", "#FFC62828");
        }
        finally
        {
            IsExecuting = false;
        }
    }

    /// <summary>Maps the builder's metrics to the execution service's smaller carrier type.</summary>
    internal static OptionStrategyMetrics ConvertMetrics(OptionWorkspaceMetrics m)
        => new()
        {
            NetDebit = m.NetEntryCost,
            NetDebitMid = m.NetMidCost,
            LeggingCostUsd = m.LeggingCostUsd,
            MaxProfit = m.MaxProfit,
            MaxLoss = m.MaxLoss,
            LossAtZero = m.LossAtZero,
            BreakEvens = [.. m.BreakEvens.Select(b => b.Price)],
            NetDelta = m.NetDelta,
            NetGamma = m.NetGamma,
            NetVega = m.NetVega,
            NetTheta = m.NetTheta,
            RiskRewardRatio = m.RiskRewardRatio,
            ProbabilityOfProfit = m.ProbabilityOfProfit,
            SlopeAbove = m.SlopeAbove,
            SlopeBelow = m.SlopeBelow,
            Curve = m.Curve,
            IsPayoffValid = m.IsPayoffValid,
            Caveat = m.Caveat,
        };

    /// <summary>Orders of the strategy went out — listeners can reconcile their displayed state with the venue's.</summary>
    public event Action? StrategyExecuted;

    /// <summary>Result of the last execution: summary and legs.</summary>
    public OptionStrategyExecutionResult? LastExecutionResult { get; private set; }

    public OptionStrategyConfirmation BuildConfirmation(OptionStrategyPlan plan, OptionWorkspaceMetrics metrics) => new()
    {
        Exchange = ExchangeName?.Invoke() ?? "",
        StrategyName = plan.Definition.PersianName,
        EnglishName = plan.Definition.EnglishName,
        Underlying = plan.Underlying,
        SettleCoin = plan.SettleCoin,
        Summary = PlanSummaryText,
        Legs = [.. plan.Legs
            .OrderBy(l => l.Side == OrderSide.Buy ? 0 : 1) // bought legs listed first
            .Select(l => $"{l.SideText} {l.Quantity.ToString("0.####", CultureInfo.InvariantCulture)}× {OptionNumberFormat.Strike(l.Strike)} {l.TypeText} · {OptionSymbol.ToExpDate(l.Expiry)} @ {OptionNumberFormat.Premium(l.Premium)}")],
        NetLabel = NetDebitLabel,
        NetText = NetDebitText,
        MaxProfitText = MaxProfitText,
        MaxLossText = MaxLossText,
        BreakEvenText = BreakEvenText,
        LeggingCostText = LeggingCostText,
        EntryFeeText = EntryFeeText,
        EntryFeeValueText = _metrics?.Fee is { IsComplete: true, EntryFees: { } entryFees } ? Amount(entryFees) + Suffix : "",
        NetAfterFeesText = NetAfterFeesText,
        IsRiskUnbounded = metrics.IsPayoffValid && metrics.MaxLoss is null,
        Caveat = metrics.Caveat,
    };

    /// <summary>
    /// Share of the confirmed entry cost by which the freshly re-priced structure may be worse
    /// before sending is refused.
    /// </summary>
    public const decimal FreshQuoteWorseTolerance = 0.02m;

    /// <summary>Unsubscribes the cross-screen handlers. The view owns the lifetime.</summary>
    public void Detach()
    {
        // Detach must be called by the view. Otherwise the chain keeps this view model alive
        // through these handlers.
        _chain.QuotesUpdated -= OnChainQuotesUpdated;
        _chain.AnalysisUnitChanged -= OnAnalysisUnitChanged;
    }
}
