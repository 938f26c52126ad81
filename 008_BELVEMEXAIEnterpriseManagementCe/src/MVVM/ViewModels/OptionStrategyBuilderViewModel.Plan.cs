using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>Option-chain builder: structure (preset or custom) + per-leg strikes, with derived results.</summary>
public sealed partial class OptionStrategyBuilderViewModel : ViewModelBase, IOptionStrikeDragTarget
{
    /// <summary>Structure (expiry/strikes) has changed. Rebuild the plan; seed the workspace only on the first build or a template change (IV/markout/pricing refreshes keep the workspace).</summary>
    public void RebuildPlan()
    {
        // This is set while several inputs change together, so only one rebuild runs once they
        // settle.
        if (_suppressRebuild) return;
        var strategy = _selectedStrategy;
        if (strategy is null)
        {
            // With no strategy, every output is cleared and announced, so the view shows no stale
            // legs or problems.
            Plan = null;
            Metrics = null;
            LegRows.Clear();
            Problems.Clear();
            RaiseOutputs();
            return;
        }
        // Empty expiry slots and strike slots that are zero or negative are dropped, so the
        // builder only sees chosen values.
        var expiries = ExpirySlots.Select(s => s.Value).Where(v => v.HasValue).Select(v => v!.Value).ToList();
        var strikes = StrikeSlots.Select(s => s.Value).Where(v => v > 0).ToList();
        var quantity = ParsedQuantity();
        // The authoritative connected chain + the read-only extra expiries that legs can be quoted from at any expiry.
        var analysis = _chain.AnalysisTickers.Concat(_extraTickers.Values.SelectMany(t => t)).ToList();
        var plan = OptionStrategyPlanBuilder.Build(strategy, _chain.SelectedUnderlying, expiries, strikes, quantity,
            _chain.AnalysisContracts, analysis, _chain.AnalysisUnderlyingPrice, Pricing, StockQuoteFor(strategy));
        Plan = plan;
        // Seed once on a cold/changed build; afterwards keep the trader's workspace and only reconcile its quotes +
        // structure against the new plan.
        if (_reseedWorkspace) { SeedWorkspaceFromPlan(plan); _reseedWorkspace = false; _isFreeform = false; OnPropertiesChanged(nameof(IsFreeform), nameof(WorkspaceModeText), nameof(WorkspaceTitleText)); }
        else ReconcileWorkspaceWithPlan(plan);
        Recompute();
    }

    /// <summary>
    /// Replace the workspace with the plan's legs (from a template change or a cold build). A plan that needs a stock
    /// leg but has none leaves the workspace empty.
    /// </summary>
    private void SeedWorkspaceFromPlan(OptionStrategyPlan plan)
    {
        var ws = OptionStrategyWorkspace.Empty(plan.Underlying, plan.UnderlyingPrice);
        // The empty workspace replaces the old one, so a stock-based template never runs with its
        // option legs alone.
        if (plan.Definition.Stock is not null && plan.Stock is null) { _workspace = ws; return; }
        foreach (var leg in plan.Legs)
            ws = ws.AddLeg(OptionWorkspaceLeg.FromPlanLeg(leg));
        _workspace = plan.Stock is not null ? ws with { Stock = plan.Stock } : ws;
    }

    private void ReconcileWorkspaceWithPlan(OptionStrategyPlan plan)
    {
        var planShape = plan.Legs.Select(l => (l.Symbol, l.Side)).ToList();
        var wsShape = _workspace.Legs.Select(l => (l.Symbol, l.Side)).ToList();
        // Any difference in the set of (Symbol, Side) pairs, or in their count, counts as a
        // structural change and reseeds. Except works set-wise, so the count check is what catches
        // two legs sharing one pair. A required stock leg that the plan could not supply also
        // reseeds, which leaves the workspace empty.
        if (planShape.Count != wsShape.Count || planShape.Except(wsShape).Any() || wsShape.Except(planShape).Any() ||
            (plan.Definition.Stock is not null && plan.Stock is null))
        { SeedWorkspaceFromPlan(plan); return; }
        var legs = new List<OptionWorkspaceLeg>(plan.Legs.Count);
        foreach (var pl in plan.Legs)
        {
            // Reached only when both shapes hold the same (Symbol, Side) pairs, so First always
            // finds a match. The leg is rebuilt from the plan so strike, expiry and quote follow
            // the new structure, while the trader's custom entry price and exclusion flag carry
            // over.
            var wl = _workspace.Legs.First(w => w.Symbol == pl.Symbol && w.Side == pl.Side);
            legs.Add(OptionWorkspaceLeg.FromPlanLeg(pl) with { CustomEntryPrice = wl.CustomEntryPrice, Excluded = wl.Excluded });
        }
        // Stock is taken from the plan whenever either side has one, so a stock leg the new plan
        // dropped is cleared rather than kept stale.
        _workspace = plan.Stock is not null || _workspace.Stock is not null
            ? _workspace with { Legs = legs, UnderlyingPrice = plan.UnderlyingPrice, Stock = plan.Stock }
            : _workspace with { Legs = legs, UnderlyingPrice = plan.UnderlyingPrice };
    }

    /// <summary>Re-resolve each active leg's per-leg quote from the chain + recompute metrics and rows. No structural change.</summary>
    private void Recompute()
    {
        RefreshWorkspaceQuotes();

        // The nearest active expiry drives the call deltas passed to the stats. With no active
        // legs this is the default DateTime, so the earlier return keeps nothing stale.
        var expiry = _workspace.ActiveLegs.Select(l => l.Expiry).OrderBy(e => e).FirstOrDefault();
        _metrics = OptionWorkspaceStats.Compute(_workspace, CallDeltasOfExpiry(expiry), _feePolicy, _feeStyle);

        Problems.Clear();
        // Problems is cleared just before this call because BuildExecutionPath adds to it. Calling
        // it twice without clearing would duplicate the entries.
        _plan = BuildExecutionPath();

        LegRows.Clear();
        for (var i = 0; i < _workspace.Legs.Count; i++)
            LegRows.Add(new OptionBuilderLegRow(_workspace.Legs[i], i, NameOf(_workspace.Legs[i].Symbol), IsViewOnly));

        // Notify the title too: every recompute (catalogue/chain/execution change) can alter the breakeven it quotes.
        OnPropertyChanged(nameof(WorkspaceTitleText));
        OnPropertyChanged(nameof(IsScenarioAvailable));
        OnPropertyChanged(nameof(ScenarioMaxDays));
        OnPropertyChanged(nameof(ScenarioLabelText));
        RefreshMatrix();
        RecomputeScenario();
        RaiseOutputs();
    }

    private void RefreshWorkspaceQuotes()
    {
        if (_workspace.ActiveLegs.Count == 0) return;
        var stock = _workspace.Stock;
        if (stock is not null)
        {
            var quote = StockQuoteSource?.Invoke();
            // A quote with zero, negative or unchanged price leaves the stock leg as it is, so a
            // missing feed never zeroes the position.
            if (quote is not null && quote.Price > 0 && quote.Price != stock.Price)
                _workspace = _workspace with { Stock = stock with { Price = quote.Price, IsExecutablePrice = quote.IsExecutable, PriceBasis = quote.Basis } };
        }
        var tickers = TickerMap();
        // Per-contract fee schedule (Binance `deliveryFeeRate` — a contract attribute, not an account or strategy one).
        var feeRates = _chain.AnalysisContracts
            .Where(c => c.AnalysisSymbol is not null)
            .GroupBy(c => c.Symbol, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().DeliveryFeeRate, StringComparer.OrdinalIgnoreCase);
        var legs = new List<OptionWorkspaceLeg>(_workspace.Legs.Count);
        var changed = false;
        foreach (var l in _workspace.Legs)
        {
            // The fee rate is filled only while the leg has none, so a rate already on the leg is
            // never overwritten. This counts as a change even when the leg has no ticker.
            var withFee = l.DeliveryFeeRate is null && feeRates.TryGetValue(l.Symbol, out var r) ? l with { DeliveryFeeRate = r } : l;
            if (!ReferenceEquals(withFee, l)) changed = true;
            if (tickers.TryGetValue(withFee.Symbol, out var t) && t is not null)
            {
                var premium = OptionStrategyPlanBuilder.ResolvePremium(_pricing, withFee.Side, t.Bid1Price, t.Ask1Price, t.MarkPrice);
                var updated = withFee with
                { Bid = t.Bid1Price, Ask = t.Ask1Price, Mark = t.MarkPrice, Delta = t.Delta, Gamma = t.Gamma, Vega = t.Vega, Theta = t.Theta, MarkIv = t.MarkIv, MarketPremium = premium };
                // The hook may replace the quoted leg. When the hook is unset or returns null, the
                // leg keeps the chain quote.
                legs.Add(LegQuoteHook?.Invoke(updated, t) ?? updated);
                changed = true;
            }
            else legs.Add(withFee);
        }
        // The chain's underlying price is taken only while it is positive and the chain shows the
        // workspace's own underlying; otherwise the workspace keeps its previous price.
        var spot = _chain.AnalysisUnderlyingPrice > 0 && string.Equals(_chain.SelectedUnderlying, _workspace.Underlying, StringComparison.OrdinalIgnoreCase)
            ? _chain.AnalysisUnderlyingPrice : _workspace.UnderlyingPrice;
        if (changed || _workspace.UnderlyingPrice != spot)
            _workspace = _workspace with { Legs = legs, UnderlyingPrice = spot };
    }

    /// <summary>
    /// Connected-chain tickers come before the extra expiries, and only the first ticker per symbol
    /// is kept (case-insensitive). The connected chain therefore wins over an extra-expiry
    /// duplicate.
    /// </summary>
    private Dictionary<string, OptionTickerDto?> TickerMap() =>
        _chain.AnalysisTickers.Concat(_extraTickers.Values.SelectMany(t => t))
            .GroupBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => (OptionTickerDto?)g.First(), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Build the executable plan: the template plan while the formula is followed, otherwise a plan re-resolved from the
    /// free-form workspace's recognised shape; null (with a problem) when nothing is executable.
    /// </summary>
    private OptionStrategyPlan? BuildExecutionPath()
    {
        if (_workspace.ActiveLegs.Count == 0)
        {
            // With an empty workspace, only a stock-based template explains why it is empty, for
            // example when no stock quote was available. The generic empty message is still added
            // after it.
            if (!_isFreeform && _selectedStrategy?.Stock is not null)
            {
                var stockPlan = BuildTemplatePlan();
                foreach (var p in stockPlan.Problems) Problems.Add(p);
                if (stockPlan.Stock is null)
                {
                    var reason = StockReasonSource?.Invoke();
                    if (reason is { Length: > 0 }) Problems.Add(reason);
                }
            }
            Problems.Add("میز کار خالی است — ساختار، سررسید و استرایک را انتخاب کنید."); return null;
        }

        if (!_isFreeform)
        {
            var planPath = BuildTemplatePlan();
            foreach (var p in planPath.Problems) Problems.Add(p);
            // Excluding a leg removes it from the executable plan; surface that instead of silently routing the reduced structure.
            if (_workspace.ExcludedLegCount > 0)
                Problems.Add($"{_workspace.ExcludedLegCount} پای خارج‌شده روی میز است — سفارش فقط پاهای روی میز را " + "اجرا می‌کند؛ برگردانید یا حذفشان کنید تا «اعمال» فعال شود.");
            // A template plan whose leg count no longer matches the active legs is flagged.
            else if (planPath.IsExecutable && _workspace.ActiveLegs.Count != planPath.Legs.Count)
                Problems.Add("پاهای میز با پلن قالب یکی نیست — میز آزاد شده است.");
            return planPath;
        }

        var definition = OptionStrategyRecognizer.RecognizeDefinition(_workspace.ActiveLegs.Select(l => l.Shape));
        if (definition is null)
        { Problems.Add("شکل فعلی میز با هیچ قالب اجرایی کاتالوگ یکی نیست — تحلیل آزاد است، ولی اجرای ساختار سفارشی مسدود است."); return null; }

        // Free-form execution: re-resolve the active legs' expiries, strikes and quantity against the connected chain +
        // read-only extras, with the same pricing as the template plan.
        var expiries = _workspace.ActiveLegs.Select(l => l.Expiry).Distinct().OrderBy(e => e).ToList();
        var strikes = _workspace.ActiveLegs.Select(l => l.Strike).Distinct().OrderBy(s => s).ToList();
        // The single execution quantity is the smallest leg of the structure (quantity lives at the strategy level, not per leg).
        var quantity = _workspace.ActiveLegs.Min(l => l.Quantity);

        var analysis = _chain.AnalysisTickers.Concat(_extraTickers.Values.SelectMany(t => t)).ToList();
        var plan = OptionStrategyPlanBuilder.Build(definition, _workspace.Underlying, expiries, strikes, quantity,
            _chain.AnalysisContracts, analysis, _chain.AnalysisUnderlyingPrice, _pricing, (OptionStockQuote?)null);
        foreach (var p in plan.Problems) Problems.Add(p);
        return plan;
    }
}
