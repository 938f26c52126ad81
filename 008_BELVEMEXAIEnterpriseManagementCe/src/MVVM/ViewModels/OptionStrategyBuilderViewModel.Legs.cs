/*
 * Manages the leg stack of the option strategy workspace and publishes the payoff chart data built
 * from it. Legs arrive from the chain, from an external workspace or a clipboard link, or are
 * changed through the leg editor, toggled, removed or cleared. Each path replaces _workspace with
 * the workspace returned by its AddLeg, RemoveLeg, ReplaceLeg or SetExcluded method, then calls
 * Recompute and sets a status message. Structural changes also set _isFreeform and notify
 * IsFreeform, WorkspaceModeText and WorkspaceTitleText. RaiseOutputs picks the curve to draw,
 * refreshes every derived property and raises PayoffChanged last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// سازندهٔ ساختار اختیار معامله: پشتهٔ پاها و دادهٔ نمودار سود و زیان
/// (از طریق PayoffChanged / PayoffData).
/// </summary>
public sealed partial class OptionStrategyBuilderViewModel : ViewModelBase, IOptionStrikeDragTarget
{
    /// <summary>ساخت طرح قالب از سررسیدها و استرایک‌های انتخاب‌شده و تیکرهای نردبان.</summary>
    private OptionStrategyPlan BuildTemplatePlan()
    {
        // Only filled slots reach the plan: expiry slots without a value and strike slots at zero
        // or below are dropped, and slot order is kept.
        var def = _selectedStrategy;
        var expiries = ExpirySlots.Select(s => s.Value).Where(v => v.HasValue).Select(v => v!.Value).ToList();
        var strikes = StrikeSlots.Select(s => s.Value).Where(v => v > 0).ToList();
        var qty = ParsedQuantity();

        // تیکرهای تحلیل به‌همراه تیکرهای سررسیدهای افزوده.
        var tickers = _chain.AnalysisTickers.Concat(_extraTickers.Values.SelectMany(t => t)).ToList();
        // The stock quote is looked up for the selected strategy definition, and the quantity is
        // already scaled by ContractSize.
        return OptionStrategyPlanBuilder.Build(
            def, _chain.SelectedUnderlying, expiries, strikes, qty,
            _chain.AnalysisContracts, tickers,
            _chain.AnalysisUnderlyingPrice, _pricing, StockQuoteFor(def));
    }

    /// <summary>تعداد واردشده ضربدر اندازهٔ قرارداد؛ وگرنه در حالت فقط‌نمایش یک قرارداد، و در غیر آن حداقل سفارش نردبان (پیش‌فرض ۰٫۰۱).</summary>
    private decimal ParsedQuantity()
    {
        // Typed text is parsed with the invariant culture and scaled by ContractSize, so typing 4
        // with a ContractSize of 0.5 gives 2. Blank, unparseable, zero or negative input falls
        // through to the fallbacks below.
        if (decimal.TryParse(_quantityText.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var n) && n > 0)
            return n * ContractSize;
        // In view-only mode the fallback is exactly one contract.
        if (IsViewOnly) return ContractSize;
        // Takes the first contract in AnalysisContracts order that has a positive MinOrderQty; if
        // none has one, the result is 0.01.
        var min = _chain.AnalysisContracts.FirstOrDefault(c => c.MinOrderQty > 0)?.MinOrderQty;
        return min ?? 0.01M;
    }

    /// <summary>جفت‌های (استرایک، دلتا) CALLهای یک سررسید به ترتیب استرایک؛ کمتر از دو نمونه = ناموجود.</summary>
    private IReadOnlyList<(decimal Strike, decimal Delta)>? CallDeltasOfExpiry(DateOnly expiry)
    {
        // An unset expiry (default DateOnly) yields no delta list.
        if (expiry == default) return null;
        // SortedList keeps the pairs in ascending strike order.
        var pairs = new SortedList<decimal, decimal>();
        foreach (var t in _chain.AnalysisTickers.Concat(_extraTickers.Values.SelectMany(x => x)))
            if (OptionAnalysisSymbol.TryRead(t.Symbol, _chain.SelectedUnderlying, out var s) && s != null && s.IsCall && s.ExpiryDate == expiry && t.Delta != 0)
                pairs[s.Strike] = t.Delta;
        // Fewer than two distinct strikes return null rather than a one-point list.
        return pairs.Count < 2 ? null : pairs.Select(kv => (kv.Key, kv.Value)).ToList();
    }

    private void RaiseOutputs()
    {
        // با سیاست کارمزد و منحنی‌های معتبر، نمودار روی اعداد خالص پس از کارمزد رسم می‌شود.
        var primary = _metrics;
        string? tag = null;
        // The net-of-fees curve replaces the raw one only when a fee policy is set and both the
        // net and the pre-fee metrics are valid with at least two curve points. Otherwise primary
        // stays _metrics and there is no footnote.
        if (_feePolicy != null
            && _metrics?.NetOfFees is { IsPayoffValid: true } net
            && net.Curve is { Count: >= 2 }
            && _metrics is { IsPayoffValid: true } pre
            && pre.Curve is { Count: >= 2 })
        {
            primary = net;
            tag = "اعداد نمودار: خالص پس از کارمزد تخمینی (" + FeeStyleText
                + ") — منحنی خام با برداشتن سیاست کارمزد.";
        }

        // Each chart leg keeps its index in the full Legs list, taken before excluded legs are
        // filtered out. With legs 0, 1 and 2 where leg 1 is excluded, the chart gets legs 0 and 2,
        // matching workspace positions.
        var legs = _workspace.Legs
            .Select((l, i) => (l, i))
            .Where(x => !x.l.Excluded)
            .Select(x => new OptionChartLeg(x.i, x.l.Strike, x.l.Type == OptionType.Call,
                x.l.Side == BELVEMEX.AI.Enterprise.Library.Enums.OrderSide.Buy, NameOf(x.l.Symbol)))
            .ToList();
        // Strike markers come from active legs only, without duplicates, in ascending order.
        var strikes = _workspace.ActiveLegs.Select(l => l.Strike).Distinct().OrderBy(s => s).ToList();

        // The estimated curve is requested only when the primary metrics have no usable curve and
        // at least one leg is active. If EstimatedCurveSource is not set, it stays null.
        var estimated = primary is { IsPayoffValid: true, Curve.Count: >= 2 }
            ? null
            : _workspace.ActiveLegs.Count > 0 ? EstimatedCurveSource?.Invoke(_workspace) : null;

        // There are three fallbacks: the primary curve with the fee footnote, then the estimated
        // curve with its own footnote, then a message. The message is the metrics caveat if there
        // is one, otherwise a hint to fix problems or to pick a structure.
        PayoffData = primary is { IsPayoffValid: true, Curve.Count: >= 2 }
            ? new OptionPayoffChartData(primary.Curve!, strikes,
                primary.BreakEvens.Select(b => b.Price).ToList(), _workspace.UnderlyingPrice, null)
            {
                Overlays = ScenarioOverlay,
                Footnote = tag,
                Legs = legs,
            }
            : estimated is { Curve.Count: >= 2 }
            ? new OptionPayoffChartData(estimated.Curve!, strikes, estimated.BreakEvens, _workspace.UnderlyingPrice, null)
            {
                Overlays = ScenarioOverlay,
                Footnote = estimated.Footnote,
                Legs = legs,
            }
            : OptionPayoffChartData.WithMessage(
                _metrics?.Caveat ?? (Problems.Count > 0 ? "ابتدا ایرادهای ساختار را برطرف کنید." : "ساختار و استرایک‌ها را انتخاب کنید."));

        // Every text and flag derived from the metrics is notified together after PayoffData is
        // set.
        OnPropertiesChanged(nameof(HasLegs), nameof(HasProblems), nameof(CanApply),
            nameof(NetDebitText), nameof(NetDebitLabel), nameof(NetDebitColor),
            nameof(MaxProfitText), nameof(MaxLossText), nameof(MaxLossColor), nameof(BreakEvenText), nameof(RiskRewardText),
            nameof(ProbabilityText), nameof(NetDeltaText), nameof(NetGammaText), nameof(NetVegaText), nameof(NetThetaText),
            nameof(NetThetaColor), nameof(LeggingCostText), nameof(CaveatText), nameof(HasCaveat),
            nameof(PlanSummaryText),
            nameof(ExpiryWarningText), nameof(HasExpiryWarning), nameof(WorkspaceModeText), nameof(WorkspaceTitleText),
            nameof(IsFreeform), nameof(ScenarioLabelText),
            nameof(IsScenarioAvailable), nameof(ScenarioMaxDays),
            nameof(EntryFeeText), nameof(NetAfterFeesText), nameof(HasFeeInfo), nameof(FeeCaveatText),
            nameof(MetricsBasisText), nameof(ViewOnlyNoteText));
        // The chart event fires after all property notifications, so listeners read updated
        // values.
        PayoffChanged?.Invoke();
    }

    /// <summary>
    /// Color is set before the message, so a binding reacting to the message already sees the new
    /// color.
    /// </summary>
    private void SetStatus(string message, string color)
    {
        StatusColor = color;
        StatusMessage = message;
    }

    /// <summary>افزودن مستقیم یک پا از نردبان به میز (آزادشو؛ برگشت‌پذیر با حذف پا).</summary>
    public void AddLegFromChain(string symbol, BELVEMEX.AI.Enterprise.Library.Enums.OrderSide side,
        decimal bid, decimal ask, decimal mark,
        decimal delta = 0m, decimal gamma = 0m, decimal vega = 0m, decimal theta = 0m, decimal markIv = 0m)
    {
        // فقط قرارداد قابل‌اجرا (قیمت ورود بزرگ‌تر از صفر از Bid/Ask/mark) به میز می‌آید.
        var premium = OptionStrategyPlanBuilder.ResolvePremium(_pricing, side, bid, ask, mark);
        // The entry price depends on the current pricing mode and side. A contract whose resolved
        // price is zero or below is refused, and the workspace is left unchanged.
        if (premium <= 0)
        {
            SetStatus("این قرارداد قیمت قابل اجرا ندارد (Bid/Ask/mark همه صفر) — به میز اضافه نشد.", "#FFC62828");
            return;
        }
        try
        {
            // Quantity comes from the quantity box, or from its fallbacks. midPremium is the
            // bid/ask mean only when both are positive: bid 10 and ask 12 give 11, while bid 0
            // gives mark.
            var leg = OptionWorkspaceLeg.Create(symbol, side, ParsedQuantity(), premium,
                midPremium: bid > 0 && ask > 0 ? (bid + ask) / 2 : mark,
                bid: bid, ask: ask, mark: mark,
                delta: delta, gamma: gamma, vega: vega, theta: theta, markIv: markIv,
                underlyingLabel: _chain.SelectedUnderlying);

            _workspace = _workspace.AddLeg(leg);
            // تغییر ساختار واقعی → آزادشو؛ قالب به‌عنوان مبدأ دیگر معتبر نیست.
            _isFreeform = true;
            OnPropertiesChanged(nameof(IsFreeform), nameof(WorkspaceModeText), nameof(WorkspaceTitleText));
            // EnsureTickersAsync is not awaited and has no cancellation, so Recompute runs
            // immediately on the data already held.
            EnsureTickersAsync(System.Threading.CancellationToken.None);
            Recompute();
            SetStatus($"پای {OptionSymbol.ComposeShortLabel(leg.Underlying, leg.Strike, leg.Type == OptionType.Call, leg.Expiry)} به میز اضافه شد و میز آزاد شد.", "#FF2E7D32");
        }
        catch (Exception ex)
        {
            // Any exception from creating or adding the leg becomes a red status instead of
            // propagating.
            SetStatus($"افزودن پا ممکن نشد: {ex.Message}", "#FFC62828");
        }
    }

    /// <summary>بارگذاری میز از خارج.</summary>
    public void LoadWorkspace(OptionStrategyWorkspace workspace)
    {
        // A rejected workspace stops here; AdoptWorkspace has already set the error status.
        if (!AdoptWorkspace(workspace)) return;
        EnsureTickersAsync(System.Threading.CancellationToken.None);
        Recompute();
        SetStatus("میز از خارج بارگذاری شد — مبناها با ورود واقعی پاها قفل‌اند تا خودتان عوضشان کنید.", "#FF546E7A");
    }

    /// <summary>
    /// بارگذاری میز از خارج همراه با دادهٔ زندهٔ تازه برای هر سررسید: تیکرهای سررسید جاری نردبان
    /// به نردبان سپرده می‌شوند و بقیه به‌عنوان تیکرهای سررسیدهای افزوده نگه داشته می‌شوند.
    /// </summary>
    public bool LoadWorkspace(OptionStrategyWorkspace workspace,
        IReadOnlyDictionary<DateOnly, IReadOnlyList<OptionTickerDto>> hydration)
    {
        // Both arguments are required; null throws before any state changes.
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(hydration);

        if (!AdoptWorkspace(workspace)) return false;

        // Tickers for the chain's selected expiry go to the chain itself, but only when that
        // expiry exists in the hydration map.
        if (_chain.SelectedExpiry is { } chainExpiry && hydration.TryGetValue(chainExpiry, out var selectedTickers))
            _chain.AdoptTickers(selectedTickers);
        // Every other expiry is stored as extra tickers, overwriting any earlier entry for it.
        // When the chain has no selected expiry, all of them land here.
        foreach (var (expiry, tickers) in hydration)
            if (expiry != _chain.SelectedExpiry)
                _extraTickers[expiry] = _chain.ToAnalysisUnit(tickers);

        // Extra prices are shown before Recompute, so the metrics use the freshly stored tickers.
        ShowExtraPrices();
        Recompute();
        SetStatus("میز از خارج بارگذاری شد — کوت‌ها و یونانی‌ها از دادهٔ زندهٔ تازه نشسته شدند و مبناها با ورود واقعی پاها قفل‌اند تا خودتان عوضشان کنید.", "#FF546E7A");
        return true;
    }

    /// <summary>نصب میز بیرونی پس از بررسی هم‌خوانی دارایی پایه با نردبان جاری.</summary>
    private bool AdoptWorkspace(OptionStrategyWorkspace workspace)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        // The underlying check runs only when the workspace has active legs, and the comparison
        // ignores case. A workspace without active legs is accepted whatever its underlying.
        if (workspace.ActiveLegs.Count > 0
            && !string.Equals(workspace.Underlying, _chain.SelectedUnderlying, StringComparison.OrdinalIgnoreCase))
        {
            SetStatus($"میز متعلق به {workspace.Underlying} است ولی نردبان جاری {_chain.SelectedUnderlying} است — " +
                      "اول دارایی را عوض کنید.",
                "#FFC62828");
            return false;
        }

        // Adopting always turns on freeform mode and clears _reseedWorkspace.
        _workspace = workspace;
        _isFreeform = true;
        _reseedWorkspace = false;
        OnPropertiesChanged(nameof(IsFreeform), nameof(WorkspaceModeText), nameof(WorkspaceTitleText));
        return true;
    }

    /// <summary>ویرایش یک پا از پشته در پنجرهٔ ویرایشگر همراه با جایگزین‌های نردبان.</summary>
    public void OpenLegEditor(OptionBuilderLegRow row)
    {
        // A null row or an index outside the leg list is ignored silently.
        if (row is null || row.Index < 0 || row.Index >= _workspace.Legs.Count) return;
        // بدون میزبان پنجره، ویرایش انجام نمی‌شود.
        if (LegEditorHost == null)
        {
            SetStatus("مسیر پنجرهٔ ویرایش وصل نیست — ویرایش انجام نشد (fail-closed).", "#FFC62828");
            return;
        }
        // The leg is captured before the dialog opens, so ApplyLegEditor can compare it with the
        // edit to decide whether the change is structural.
        var original = _workspace.Legs[row.Index];
        var editor = new OptionLegEditorViewModel(original, BuildAlternatives(original));
        // A false return from the host means the dialog was cancelled, and the workspace stays
        // unchanged.
        if (!LegEditorHost(editor)) return;

        ApplyLegEditor(row.Index, original, editor.BuildResult());
    }

    /// <summary>
    /// اعمال نتیجهٔ ویرایشگر: بدون پای ویرایش‌شده → هیچ تغییر میزی.
    /// ویرایش ساختاری (نماد/سمت/تعداد/سررسید) = شکستن قالب و آزادشو؛ تغییر فقط قیمت یا وضعیت = همان ساختار.
    /// </summary>
    public void ApplyLegEditor(int index, OptionWorkspaceLeg original, OptionLegEditorResult result)
    {
        try
        {
            // Removal takes precedence over an edited leg. If the result carries neither, only
            // Recompute runs.
            if (result.Remove)
            {
                _workspace = _workspace.RemoveLeg(index);
                EnterFreeform("پا از میز حذف شد.");
            }
            else if (result.Leg is { } edited)
            {
                _workspace = _workspace.ReplaceLeg(index, edited);
                // Price-only or status-only edits leave _isFreeform as it was, so a template-based
                // workspace stays template-based.
                if (IsStructuralEdit(original, edited))
                    EnterFreeform("پا ویرایش شد و میز آزاد شد — شکل فعلی مستقل از قالب تحلیل می‌شود.");
                else
                    SetStatus("قیمت ورود یا وضعیت پا به روز شد؛ ساختار همچنان از قالب آماده پیروی می‌کند.", "#FF546E7A");
            }
            // Recompute runs only if the removal or replacement did not throw.
            Recompute();
        }
        catch (Exception ex)
        {
            SetStatus($"اعمال ویرایش ممکن نشد: {ex.Message}", "#FFC62828");
        }
    }

    /// <summary>ویرایش ساختاری: تغییر نماد، سمت، تعداد یا سررسید.</summary>
    private static bool IsStructuralEdit(OptionWorkspaceLeg original, OptionWorkspaceLeg edited)
        => !string.Equals(original.Symbol, edited.Symbol, StringComparison.OrdinalIgnoreCase)
           || original.Side != edited.Side
           || original.Quantity != edited.Quantity
           || original.Expiry != edited.Expiry;

    /// <summary>شکستن قالب: حالت آزادشو روشن و بیننده‌ها به‌روز می‌شوند.</summary>
    private void EnterFreeform(string message)
    {
        _isFreeform = true;
        OnPropertiesChanged(nameof(IsFreeform), nameof(WorkspaceModeText), nameof(WorkspaceTitleText));
        SetStatus(message, "#FF546E7A");
    }

    /// <summary>پاهای جایگزین همان پا: سمت ثابت؛ همان سررسید و استرایک با نوع مخالف؛ یا همان استرایک/نوع، سررسید دیگر.</summary>
    public List<OptionLegAlternative> BuildAlternatives(OptionWorkspaceLeg leg)
    {
        var tickers = TickerMap();
        var list = new List<OptionLegAlternative>();
        var wantCall = leg.Type == OptionType.Call;
        foreach (var c in _chain.AnalysisContracts)
        {
            // Contracts without a parsed symbol, or with a different settle coin from the leg, are
            // skipped.
            if (c.AnalysisSymbol is not { } s || s.SettleCoin != leg.SettleCoin) continue;
            // A "Switch" candidate has the same expiry and strike with the opposite call/put type.
            // An "Expiry" candidate has the same strike and type with another expiry, so one
            // contract can never match both.
            var sameExpiry = s.ExpiryDate == leg.Expiry && s.Strike == leg.Strike && s.IsCall != wantCall;
            var sameRight = s.Strike == leg.Strike && s.IsCall == wantCall && s.ExpiryDate != leg.Expiry;
            if (!sameExpiry && !sameRight) continue;
            // Candidates without a ticker, or whose resolved entry price is not positive, are
            // skipped.
            if (!tickers.TryGetValue(c.Symbol, out var t) || t is null) continue;
            var premium = OptionStrategyPlanBuilder.ResolvePremium(_pricing, leg.Side, t.Bid1Price, t.Ask1Price, t.MarkPrice);
            if (premium <= 0) continue;
            // The alternative keeps the leg's side and quantity. Its entry price uses the current
            // pricing mode, while midPremium is always resolved with Mid pricing.
            var alt = OptionWorkspaceLeg.Create(c.Symbol, leg.Side, leg.Quantity, premium,
                bid: t.Bid1Price, ask: t.Ask1Price, mark: t.MarkPrice,
                delta: t.Delta, gamma: t.Gamma, vega: t.Vega, theta: t.Theta, markIv: t.MarkIv,
                midPremium: OptionStrategyPlanBuilder.ResolvePremium(OptionExecutionPricing.Mid, leg.Side, t.Bid1Price, t.Ask1Price, t.MarkPrice), deliveryFeeRate: c.DeliveryFeeRate, underlyingLabel: _chain.SelectedUnderlying);
            var label = (s.IsCall ? "CALL" : "PUT") + " · " + OptionSymbol.ToExpDate(s.ExpiryDate) + " @ " + OptionNumberFormat.Premium(premium);
            list.Add(new OptionLegAlternative(alt, label, sameExpiry ? "Switch" : "Expiry"));
        }
        return list;
    }

    /// <summary>روشن/خاموش کردن یک پا در منحنی (برگشت‌پذیر)؛ روشن شدن دوباره قیمت ورود همان پا را دارد.</summary>
    public void ToggleLegExcluded(OptionBuilderLegRow row)
    {
        // Flipping Excluded keeps the leg and its entry price and does not switch the workspace to
        // freeform.
        if (row is null || row.Index >= _workspace.Legs.Count) return;
        _workspace = _workspace.SetExcluded(row.Index, !_workspace.Legs[row.Index].Excluded);
        Recompute();
    }

    public void RemoveLeg(OptionBuilderLegRow row)
    {
        // Removing a leg always makes the workspace freeform.
        if (row is null || row.Index >= _workspace.Legs.Count) return;
        _workspace = _workspace.RemoveLeg(row.Index);
        EnterFreeform("پا از میز حذف شد.");
        Recompute();
    }

    /// <summary>
    /// خالی‌کردن پشته از دکمهٔ «ساختار جدید» هدر. همیشه آزادشو: قالب به‌عنوان مبدأ دیگر معتبر نیست.
    /// </summary>
    public void ClearWorkspace()
    {
        // The empty workspace takes the chain's current underlying and analysis price.
        _workspace = OptionStrategyWorkspace.Empty(_chain.SelectedUnderlying, _chain.AnalysisUnderlyingPrice);
        _isFreeform = true;
        OnPropertiesChanged(nameof(IsFreeform), nameof(WorkspaceModeText), nameof(WorkspaceTitleText));
        Recompute();
        SetStatus("میز خالی شد — از نردبان (راست‌کلیک) پا اضافه کنید.", "#FF546E7A");
    }

    /// <summary>لینک ساختار میز جاری را در کلیپ‌بورد میزبان می‌گذارد.</summary>
    public void CopyStructureLink()
    {
        // With no clipboard writer attached, nothing is encoded and an error status is shown.
        if (ClipboardWriter == null) { SetStatus("مسیر کلیپ‌بورد وصل نیست — کپی انجام نشد.", "#FFC62828"); return; }
        ClipboardWriter(OptionWorkspaceLink.Encode(_workspace));
        SetStatus("لینک ساختار کپی شد — در هر جای دیگر با «بازکردن از لینک» همین میز ساخته می‌شود.", "#FF2E7D32");
    }

    /// <summary>ساخت میز از لینک ساختار موجود در کلیپ‌بورد (از همان مسیر بارگذاری از خارج).</summary>
    public void LoadStructureLinkFromClipboard()
    {
        if (ClipboardReader == null) { SetStatus("مسیر کلیپ‌بورد وصل نیست — بارگذاری انجام نشد.", "#FFC62828"); return; }
        var text = ClipboardReader();
        // Empty or whitespace clipboard text is reported as a warning and not decoded.
        if (string.IsNullOrWhiteSpace(text))
        {
            SetStatus("کلیپ‌بورد خالی است — چیزی برای بارگذاری نبود.", "#FFE65100");
            return;
        }
        if (!OptionWorkspaceLink.TryDecode(text, out var parsed, out var error))
        {
            SetStatus("لینک نامعتبر: " + error, "#FFC62828");
            return;
        }
        // This goes through the single-argument LoadWorkspace, so the underlying check applies and
        // no fresh ticker data is merged.
        LoadWorkspace(parsed);
    }

}
