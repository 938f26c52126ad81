using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// برنامه‌ریز هندسی اسکنر: ساختار از روی نمودار چیده میشود.
/// </summary>
public sealed partial class OptionStrategyBuilderViewModel : ViewModelBase, IOptionStrikeDragTarget
{
    public void AutoSuggestStrikes()
    {
        var definition = _selectedStrategy;
        if (definition == null || StrikeSlots.Count == 0) return;

        var center = _chain.AnalysisUnderlyingPrice;
        var expiry = ExpirySlots.FirstOrDefault()?.Value;
        var available = StrikesFor(expiry);
        // With no listed strikes, the plan is still rebuilt, so it reflects the empty chain.
        if (available.Count == 0)
        {
            RebuildPlan();
            return;
        }

        // With no usable underlying price, the middle listed strike serves as the centre. For five
        // strikes, that is index 2.
        if (center <= 0m) center = available[available.Count / 2];

        var suggested = OptionStrategyPlanBuilder.SuggestStrikes(definition, available, center, WidthSteps, KeepSuggestedStrikesApart);

        // Rebuilds are suppressed so that each SelectNearest does not trigger its own RebuildPlan.
        // A single rebuild follows after the loop.
        _suppressRebuild = true;
        try
        {
            // Only as many slots as there are suggestions are filled. Any extra slots keep their
            // current strike.
            for (var i = 0; i < StrikeSlots.Count && i < suggested.Count; i++)
                StrikeSlots[i].SelectNearest(suggested[i]);
        }
        finally
        {
            _suppressRebuild = false;
        }

        RebuildPlan();
    }

    /// <summary>
    /// قالب را از آنچه اسکنر پیشنهاد داده میسازد: همان قالب، همان سررسیدها و همان
    /// اعتصابها (هر کدام نزدیکترین پلۀ مجاز) روی گزیدۀ فعلی بار میشود. در پایان هم برنامۀ
    /// اجرایی یک‌بار تازه میشود.
    /// </summary>
    public void LoadPlan(OptionStrategyKind kind, IReadOnlyList<DateOnly> expiries, IReadOnlyList<decimal> strikes, decimal quantity)
    {
        var definition = OptionStrategyCatalog.Find(kind);
        if (definition == null) return;

        _reseedWorkspace = true;
        _suppressRebuild = true;
        try
        {
            // The slots are recreated only when the strategy changes. Loading the same strategy
            // again keeps the existing slot objects.
            if (!ReferenceEquals(_selectedStrategy, definition))
            {
                _selectedStrategy = definition;
                OnPropertyChanged(nameof(SelectedStrategy));
                OnPropertiesChanged(nameof(HasStrategy), nameof(StrategyTitle), nameof(StrategyStructure),
                    nameof(StrategyWhenToUse), nameof(StrategyOutlookText), nameof(StrategyBadgeColor),
                    nameof(IsRiskDefinedText), nameof(IsRiskDefinedColor), nameof(NeedsWidth));

                ExpirySlots.Clear();
                for (var i = 0; i < definition.ExpiryCount; i++)
                    ExpirySlots.Add(new OptionStrategyExpirySlot(i, definition.ExpiryLabels[i], OnExpirySlotChanged));

                StrikeSlots.Clear();
                for (var i = 0; i < definition.StrikeCount; i++)
                    StrikeSlots.Add(new OptionStrategyStrikeSlot(i, definition.StrikeLabels[i], RebuildPlan));
            }

            // Choices are synced before selecting, so each date is matched against the current
            // list. A date that is not listed leaves the slot as null.
            SyncExpiryChoices();
            for (var i = 0; i < ExpirySlots.Count && i < expiries.Count; i++)
                ExpirySlots[i].Selected = ExpirySlots[i].Choices.FirstOrDefault(c => c.Date == expiries[i]);

            SyncStrikeChoices();
            for (var i = 0; i < StrikeSlots.Count && i < strikes.Count; i++)
                StrikeSlots[i].SelectNearest(strikes[i]);

            // Quantity is shown in contracts and trimmed to four decimals. For example, a quantity
            // of 2 with a ContractSize of 0.5 gives "4".
            if (quantity > 0m)
                _quantityText = (quantity / ContractSize).ToString("0.####", CultureInfo.InvariantCulture);
        }
        finally
        {
            _suppressRebuild = false;
        }

        // The field was set directly and bypassed the setter, so the change is raised here.
        OnPropertyChanged(nameof(QuantityText));
        OnPropertyChanged(nameof(QuantityIsValid));

        // اگر سررسید با چیزی که نمودار نشان میدهد فرق دارد، خود برنامه‌ریز جابه‌جا میکند
        // و نمودار با انتخاب جدید درخواست تیک تازه میدهد.
        var expiry = ExpirySlots.FirstOrDefault()?.Value;
        // The chart is moved to the plan's first expiry. Its ladder load is started without being
        // awaited.
        if (expiry.HasValue && expiry.Value != _chain.SelectedExpiry)
        {
            _chain.SelectedExpiry = expiry.Value;
            _chain.LoadLadderAsync(CancellationToken.None);
        }

        // This runs without being awaited. Fetch errors are logged inside EnsureTickersAsync.
        _ = EnsureTickersAsync(CancellationToken.None);
        RebuildPlan();
        SetStatus($"«{definition.PersianName}» از اسکنر بارگذاری شد — اعداد را بررسی کنید و اعمال بزنید.", "#FF546E7A");
    }

    // ── دست روی نمودار: هر پا به کنتراتِ خودش — دو حالت: جابهجایی روی قالب، و جابهجایی
    //    ازاد (قالب از بین میرود و هر پا مستقل شناور میشود).

    public bool CanDragStrike(decimal strike)
    {
        if (_isFreeform) return false; // در حالت آزاد هندل کرانها ظاهر نمیشود
        if (_selectedStrategy == null || !StrikeSlots.Any(s => s.Value == strike)) return false;
        return true;
    }

    public bool CanDragLeg(int legIndex)
    {
        if (legIndex < 0 || legIndex >= _workspace.Legs.Count) return false;
        var leg = _workspace.Legs[legIndex];
        if (leg.Excluded) return false;
        // In freeform mode, a leg with a custom entry price stays fixed, because moving it to
        // another contract would drop that price.
        if (_isFreeform) return !leg.CustomEntryPrice.HasValue;
        return true;
    }

    /// <summary>
    /// جابهجایی پا: پا به نزدیکترین قرارداد واقعی (همان سررسید و همان نوع، داده آمده)
    /// میرود. اگر چنین قراردادی نباشد، پا همان جا میماند. اعتصاب واقعی پس از
    /// جابهجایی برگردانده میشود.
    /// </summary>
    public decimal? MoveLeg(int legIndex, decimal targetPrice)
    {
        if (!CanDragLeg(legIndex)) return null;
        var leg = _workspace.Legs[legIndex];
        // A leg that is alone on its strike moves its slot, so the template stays intact and the
        // plan is rebuilt from the slots.
        if (MovesBySlot(leg))
            return MoveStrike(leg.Strike, targetPrice);

        var candidates = OwnContractCandidates(leg);
        // Returning the unchanged strike tells the chart to snap the leg back to where it was.
        if (candidates.Count == 0) return leg.Strike; // داده آمده‌ای برای همین سررسید/نوع نیست

        // Ties keep the AnalysisContracts order, because OrderBy is stable, so the first listed
        // contract wins.
        var nearest = candidates.OrderBy(x => Math.Abs(x.contract.AnalysisSymbol!.Strike - targetPrice)).First();
        if (string.Equals(nearest.contract.Symbol, leg.Symbol, StringComparison.OrdinalIgnoreCase))
            return leg.Strike; // همان قرارداد ماند

        var t = nearest.ticker;
        var newLeg = OptionWorkspaceLeg.Create(
            nearest.contract.Symbol, leg.Side, leg.Quantity, nearest.premium,
            null, t.Bid1Price, t.Ask1Price, t.MarkPrice, t.Delta, t.Gamma, t.Vega, t.Theta,
            t.MarkIv, OptionStrategyPlanBuilder.ResolvePremium(OptionExecutionPricing.Mid, leg.Side, t.Bid1Price, t.Ask1Price, t.MarkPrice),
            nearest.contract.DeliveryFeeRate, _chain.SelectedUnderlying);
        _workspace = _workspace.ReplaceLeg(legIndex, newLeg);
        // The first leg that moves off the template switches the whole structure to freeform.
        // After that, every leg floats on its own.
        if (!_isFreeform)
            EnterFreeform("پا روی نمودار جابه\u200Cجا شد و ساختار از قالب جدا شد.");
        Recompute();
        return newLeg.Strike;
    }

    // ── پایتام پا روی نمودار: اعتصابهای واقعی که همین پا میتواند به‌جایش بنشیند ──

    public IReadOnlyList<decimal> ListedStrikes(int legIndex)
    {
        if (!CanDragLeg(legIndex)) return Array.Empty<decimal>();
        var leg = _workspace.Legs[legIndex];
        return MovesBySlot(leg)
            ? SlotChoices(leg.Strike).Select(c => c.Strike).Distinct().OrderBy(s => s).ToList()
            : OwnContractCandidates(leg).Select(x => x.contract.AnalysisSymbol!.Strike).Distinct().OrderBy(s => s).ToList();
    }

    /// <summary>پایی که کرانش در قالب تنهاست با جابهجایی همان کران جابهجا میشود.</summary>
    private bool MovesBySlot(OptionWorkspaceLeg leg) =>
        !_isFreeform && _workspace.ActiveLegs.Count(l => l.Strike == leg.Strike) <= 1 && CanDragStrike(leg.Strike);

    /// <summary>قراردادهای واقعی همین سررسید و نوع با تیک داده آمده و قیمت مثبت.</summary>
    private List<(OptionInstrumentDto contract, OptionTickerDto ticker, decimal premium)> OwnContractCandidates(OptionWorkspaceLeg leg)
    {
        var tickers = TickerMap();
        var wantCall = leg.Type == OptionType.Call;
        return _chain.AnalysisContracts
            .Where(c => c.AnalysisSymbol is { } s && s.ExpiryDate == leg.Expiry && s.IsCall == wantCall
                        && s.SettleCoin == leg.SettleCoin)
            .Select(c => (contract: c, ticker: tickers.TryGetValue(c.Symbol, out var t) ? t : null!))
            .Where(x => x.ticker != null)
            .Select(x => (x.contract, x.ticker, premium: OptionStrategyPlanBuilder.ResolvePremium(
                _pricing, leg.Side, x.ticker.Bid1Price, x.ticker.Ask1Price, x.ticker.MarkPrice)))
            .Where(x => x.premium > 0m)
            .ToList();
    }

    /// <summary>
    /// Only choices strictly between the neighbouring slots' strikes are offered, so dragging can
    /// never reorder the legs. A neighbour of zero or less sets no bound. With neighbours 100 and
    /// 120, only 105, 110 and 115 remain. A slot holding fromStrike must exist, or First throws.
    /// </summary>
    private List<OptionStrikeChoice> SlotChoices(decimal fromStrike)
    {
        var slot = StrikeSlots.First(s => s.Value == fromStrike);
        var i = StrikeSlots.IndexOf(slot);
        var lower = i > 0 ? StrikeSlots[i - 1].Value : 0m;
        var upper = i < StrikeSlots.Count - 1 ? StrikeSlots[i + 1].Value : 0m;
        return slot.Choices.Where(c => (lower <= 0m || c.Strike > lower) && (upper <= 0m || c.Strike < upper)).ToList();
    }

    public decimal? MoveStrike(decimal fromStrike, decimal targetPrice)
    {
        if (!CanDragStrike(fromStrike)) return null;
        var slot = StrikeSlots.First(s => s.Value == fromStrike);
        var choices = SlotChoices(fromStrike);
        if (choices.Count == 0) return fromStrike;
        var nearest = choices.OrderBy(c => Math.Abs(c.Strike - targetPrice)).First();
        // Assigning only on a real change avoids a redundant rebuild.
        if (!ReferenceEquals(nearest, slot.Selected))
            slot.Selected = nearest;
        return slot.Value;
    }

    // ── نوار عرض روی نمودار ────────────────────────────────────────────────

    private void OnSetWidth(object? param)
    {
        if (param is int steps) WidthSteps = steps;
        else if (param is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) WidthSteps = n;
    }

    // ── تیکهای سررسیدِ واقعاً لازم: سررسید انتخاب نشده (همان صفحه) + همهٔ پاهای از بیرون ──

    private async Task EnsureTickersAsync(CancellationToken ct)
    {
        // The selected expiry is skipped because the chain already holds its quotes. Expiries that
        // are already cached are skipped as well.
        var wanted = ExpirySlots.Select(s => s.Value)
            .Where(d => d is { } x && x != _chain.SelectedExpiry)
            .Select(d => d!.Value)
            .Concat(_workspace.ActiveLegs.Select(l => l.Expiry).Where(d => d != _chain.SelectedExpiry))
            .Distinct()
            .Where(d => !_extraTickers.ContainsKey(d))
            .ToList();
        if (wanted.Count == 0) return;
        // Expiries are fetched one at a time. A failure is logged and the loop moves on.
        // Cancellation returns without recomputing.
        foreach (var expiry in wanted)
        {
            try
            {
                // Continuing on the captured context keeps the cache and UI updates on the calling
                // thread.
                var tickers = await _optionData.GetTickersAsync(_chain.SelectedUnderlying, OptionSymbol.ToExpDate(expiry), ct).ConfigureAwait(true);
                _extraTickers[expiry] = _chain.ToAnalysisUnit(tickers);
                ShowExtraPrices();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { return; }
            catch (Exception ex) { _logger?.Warning($"[OPTION-STRATEGY] دریافت تیک سررسید {OptionSymbol.ToExpDate(expiry)} شکست خورد: {ex.Message}"); }
        }
        // The plan is recomputed once, after all fetches have finished, rather than after each
        // expiry.
        if (_isFreeform) Recompute(); else RebuildPlan();
    }

    private void ShowExtraPrices() => OptionDeskHooks.AcceptPrices(_optionData, this, _extraTickers.Values.Cast<object>());

    /// <summary>پس از هر به‌روزرسانی رایج دفتر، ورک‌اسپیس محاسبه دوباره می‌شود.</summary>
    private void OnChainQuotesUpdated()
    {
        // Clearing the cache is what makes the following EnsureTickersAsync fetch those expiries
        // again.
        if (_extraTickers.Count > 0) // تیکهای سررسیدهای دیگر کهنه شدهاند؛ پاک و دوباره گرفته میشوند
        {
            _extraTickers.Clear();
            ShowExtraPrices();
        }
        // When the main expiry has changed, the expiries and strikes are reseeded and then
        // suggested afresh. AutoSuggestStrikes already rebuilds the plan, so the method returns
        // early.
        if (!_isFreeform && _selectedStrategy != null
            && ExpirySlots.FirstOrDefault()?.Value != _chain.SelectedExpiry)
        {
            // سررسید اصلی جابه‌جا شده
            try
            {
                _suppressRebuild = true;
                SyncExpiryChoices();
                SeedExpiries(_selectedStrategy);
                SyncStrikeChoices();
            }
            finally
            {
                _suppressRebuild = false;
            }
            AutoSuggestStrikes();
            _ = EnsureTickersAsync(CancellationToken.None);
            return;
        }
        // The strikes are filled in here if they were still empty when the slots were created.
        if (StrikeSlots.Count > 0 && StrikeSlots.All(s => s.Choices.Count == 0))
            SyncStrikeChoices(); // اعتصابها هنوز خالیاند
        if (_isFreeform)
        {
            _ = EnsureTickersAsync(CancellationToken.None);
            Recompute(); // هر پا با قیمت روز
        }
        else
        {
            RebuildPlan();
            _ = EnsureTickersAsync(CancellationToken.None);
        }
    }
}
