using System.Collections.ObjectModel;
using System.Windows;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.Library.Services.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// سازندهٔ راهبرد اختیار معامله روی زنجیرهٔ ایران: سلات‌های سررسید و قیمت اعمال،
/// خلاصهٔ ساختار، هشدار سررسید و وضعیت اجرا.
/// </summary>
public sealed partial class OptionStrategyBuilderViewModel : ViewModelBase, IOptionStrikeDragTarget
{
    /// <summary>متن یادداشت بررسی برای تابلوی زیر سفارش.</summary>
    public string CaveatText => DisplayMetrics?.Caveat ?? _metrics?.Caveat ?? "";

    /// <summary>دارای یادداشت بررسی — قاب هشداردار تابلوی سفارش شرط دارد.</summary>
    public bool HasCaveat => !string.IsNullOrEmpty(CaveatText);

    /// <summary>خلاصهٔ یک‌خطی ساختار: تعداد پا، دارایی پایه، سررسیدها، روز تا سررسید و ارز تسویه.</summary>
    public string PlanSummaryText
    {
        get
        {
            // A built plan comes first. The workspace legs are used only when the plan has no
            // legs.
            if (_plan is { Legs.Count: > 0 } plan)
            {
                var stockSuffix = _plan.Stock is null ? "" : " + سهم";
                var days = plan.DaysToNearestExpiry(Today);
                var when = string.Join(" → ", plan.Expiries.Select(OptionSymbol.ToExpDate));
                return $"{plan.Legs.Count} پا{stockSuffix} · {plan.Underlying} · {when} · {days} روز تا سررسید · تسویه {plan.SettleCoin}";
            }
            if (_workspace.ActiveLegs.Count > 0)
            {
                var d = DaysToHorizon();
                // Workspace legs can share an expiry, so expiries are de-duplicated and sorted
                // before the dates are joined.
                var when = string.Join(" → ", _workspace.ActiveLegs.Select(l => l.Expiry).Distinct().OrderBy(e => e)
                    .Select(OptionSymbol.ToExpDate));
                return $"{_workspace.ActiveLegs.Count} پا · {_workspace.Underlying} · {when} · {d} روز تا سررسید · تسویه {_workspace.SettleCoin}";
            }
            return "";
        }
    }

    /// <summary>
    /// هشدار سررسید نزدیک برای نمایش زیر متن خلاصهٔ راهبرد. خالی = هشداری نیست.
    /// بند هزینهٔ سررسید/عبور به انتهای متن افزوده می‌شود.
    /// </summary>
    public string ExpiryWarningText
    {
        get
        {
            if (_plan is null || _plan.Expiries.Count == 0) return "";
            var dte = _plan.DaysToNearestExpiry(Today);
            // Only Diagonal and Calendar strategies get the extra sentence about the near leg
            // disappearing.
            var isCalendar = SelectedStrategy?.Kind is OptionStrategyKind.DiagonalCall or OptionStrategyKind.DiagonalPut or OptionStrategyKind.DoubleDiagonal or OptionStrategyKind.CallCalendar or OptionStrategyKind.PutCalendar;
            var warning = BuildExpiryWarningText(dte, isCalendar);
            // The cost clause is attached only when there is a warning, so costs never show on
            // their own.
            return string.IsNullOrEmpty(warning) ? "" : warning + BuildExpiryCostClause();
        }
    }

    public bool HasExpiryWarning => !string.IsNullOrEmpty(ExpiryWarningText);

    /// <summary>
    /// بند هزینهٔ سررسید/عبور برای هشدار سررسید. کارمزد تحویل فقط برای پاهای ITM
    /// محاسبه می‌شود: اگر برای یکی از آن‌ها نرخ تحویل نیامده باشد، مبلغ تحویل نامشخص
    /// می‌ماند تا صفر گمراه‌کننده نمایش داده نشود.
    /// </summary>
    private string BuildExpiryCostClause()
    {
        // Without a plan there are no legs to price, so no delivery or crossing cost clause is
        // added.
        if (_plan is null) return "";

        var policy = FeePolicy;
        var spot = _plan.UnderlyingPrice;
        var coin = string.IsNullOrWhiteSpace(_plan.SettleCoin) ? "" : " " + _plan.SettleCoin;
        // Null means the delivery fee is unknown. It becomes 0 only once a fee policy and a
        // positive spot are both present, so a missing rate is never shown as zero.
        decimal? deliveryTotal = null;
        var hasItmLegs = false;
        if (policy is not null && spot > 0m)
        {
            deliveryTotal = 0m;
            foreach (var leg in _plan.Legs)
            {
                var intrinsic = leg.Type == OptionType.Call
                    ? Math.Max(spot - leg.Strike, 0m)
                    : Math.Max(leg.Strike - spot, 0m);
                // Out-of-the-money and at-the-money legs have no intrinsic value and pay no
                // delivery fee. With spot 100, a 90 call has intrinsic 10, and a 110 call has 0
                // and is skipped.
                if (intrinsic <= 0m) continue;

                hasItmLegs = true;
                var legFee = Library.Models.Options.OptionFeeCalculator.DeliveryFee(policy, true, spot, intrinsic, leg.Quantity, leg.DeliveryFeeRate);
                if (legFee is null)
                {
                    // A single ITM leg with no delivery rate makes the whole total unknown.
                    // Summing the other legs would understate the fee.
                    deliveryTotal = null;
                    break;
                }
                deliveryTotal = deliveryTotal + legFee;
            }
        }
        else
        {
            // Without a fee policy the ITM check is still needed, so that the clause can report
            // the delivery fee as unknown and not leave it out.
            hasItmLegs = spot > 0m
                && _plan.Legs.Any(leg => (leg.Type == OptionType.Call
                    ? Math.Max(spot - leg.Strike, 0m)
                    : Math.Max(leg.Strike - spot, 0m)) > 0m);
        }

        // The legging cost follows the same source order as CaveatText, with the display metrics
        // taking precedence over the computed metrics.
        var metrics = DisplayMetrics ?? _metrics;
        return ExpiryCostClause(hasItmLegs, deliveryTotal, metrics?.LeggingCostUsd, coin);
    }

    /// <summary>
    /// بند کارمزد سررسید/عبور از اعداد خام.
    /// اگر پای ITM نباشد فقط هزینهٔ عبور می‌آید؛ وقتی ITM هست و نرخ تحویل نامشخص
    /// بماند، کارمزد تحویل «نامشخص» نوشته می‌شود و هزینهٔ عبور همچنان می‌آید.
    /// </summary>
    internal static string ExpiryCostClause(bool hasItmLegs, decimal? deliveryTotal, decimal? leggingCostUsd, string coin)
    {
        var cost = "";
        // The delivery sentence appears only when some leg is ITM. The crossing cost is added on
        // its own whenever it is present.
        if (hasItmLegs)
            cost += deliveryTotal is { } total
                ? $" کارمزد تحویل تخمینی (با قیمت فعلی): {total:N2}{coin}."
                : " کارمزد تحویل: نامشخص (نرخ حساب نیامده).";
        if (leggingCostUsd is { } legging)
            cost += $" هزینه عبور از اسپرد ساختار: {legging:N2}{coin}.";
        return cost;
    }

    /// <summary>
    /// متن خام هشدار سررسید؛ نتیجهٔ خالی یعنی هشداری نیست.
    /// سررسید گذشته پیام جداگانه دارد؛ تا دو روز مانده به سررسید، هشدار تسویهٔ نقدی و
    /// گامای روز آخر، و برای کالندر هشدار ناپدید شدن پای نزدیک.
    /// </summary>
    internal static string BuildExpiryWarningText(int nearestDte, bool isCalendar)
    {
        // A negative day count takes priority over the two-day threshold, so a past expiry always
        // produces its own message.
        if (nearestDte < 0)
            return "سررسید نزدیک‌ترین پا گذشته است — این ساختار دیگر قابل اعمال نیست.";

        // Three days or more before expiry gives an empty string, which HasExpiryWarning reads as
        // no warning. The range 0 to 2 days is warned about.
        if (nearestDte > 2) return "";

        var daysLabel = nearestDte == 0
            ? "امروز روز سررسید است"
            : $"فقط {nearestDte} روز تا سررسید مانده";
        var warning = $"{daysLabel} — تسویه نقدی راس ساعت 08:00 UTC انجام می‌شود؛ پای ITM خودش تسویه می‌شود و نیازی به بستن دستی نیست. گامای روز آخر وحشی است.";

        if (isCalendar)
            warning += " پای نزدیک کالندر به‌زودی ناپدید می‌شود و باقیمانده جهت‌دار می‌ماند.";

        return warning;
    }

    /// <summary>
    /// حالت فقط‌نمایش (بورس ایران): سفارشی ثبت نمی‌شود.
    /// </summary>
    public bool IsViewOnly
    {
        get => _isViewOnly;
        set
        {
            if (!SetProperty(ref _isViewOnly, value)) return;
            // Switching to view-only with an empty quantity fills in 1, so the contract count is
            // valid right away.
            if (value && string.IsNullOrWhiteSpace(_quantityText)) _quantityText = "1";
            // These dependent properties all read IsViewOnly, so each has to be raised when it
            // changes.
            OnPropertiesChanged(nameof(CanApply), nameof(QuantityText), nameof(QuantityIsValid),
                nameof(ViewOnlyNoteText), nameof(QuantityLabelText));
        }
    }

    /// <summary>
    /// View-only amounts are in local currency and are shown whole. Otherwise they use two decimals
    /// in invariant culture.
    /// </summary>
    private string Amount(decimal v) => IsViewOnly ? OptionNumberFormat.Whole(v) : v.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// واحد پولی تحلیل از سرور؛ هنگامی که خوانده نشده باشد به «ریال» برمی‌گردد.
    /// </summary>
    private string MoneyUnitName => _chain.AnalysisMoneyUnit ?? "ریال";

    /// <summary>نام نمایشی قرارداد تحلیل با این نماد، اگر باشد.</summary>
    private string NameOf(string symbol)
        => _chain.AnalysisContracts
            .FirstOrDefault(c => string.Equals(c.Symbol, symbol, StringComparison.OrdinalIgnoreCase))?.DisplayName;

    /// <summary>
    /// پس از عوض شدن واحد پولی تحلیل: پاها و سهم با عامل سرور مقیاس می‌شوند؛
    /// راهبرد دکمه‌ای با قیمت‌های اعمال مقیاس‌شده دوباره ساخته می‌شود.
    /// </summary>
    private void OnAnalysisUnitChanged(decimal factor)
    {
        // The cached extra tickers belong to the old unit and are cleared before anything else.
        _extraTickers.Clear();
        // With no legs and no strategy there is nothing to rescale, and only the outputs are
        // refreshed.
        if (_workspace.Legs.Count == 0 && _selectedStrategy is null)
        {
            RaiseOutputs();
            return;
        }

        if (!_isFreeform && _selectedStrategy is { } def)
        {
            // راهبرد دکمه‌ای: قیمت‌های اعمال مقیاس‌شده دوباره انتخاب و پلن بازسازی می‌شود.
            var rebuilt = StrikeSlots.Select(x => x.Value * factor).ToList();
            // This suppresses the per-slot rebuilds while the strikes are reselected. A single
            // RebuildPlan runs once the loop is done.
            _suppressRebuild = true;
            try
            {
                SyncStrikeChoices();
                for (var i = 0; i < StrikeSlots.Count && i < rebuilt.Count; i++)
                    if (rebuilt[i] > 0m) StrikeSlots[i].SelectNearest(rebuilt[i]);
            }
            finally
            {
                _suppressRebuild = false;
            }
            // This flag asks RebuildPlan to reseed the workspace from the rebuilt plan.
            _reseedWorkspace = true;
            RebuildPlan();
            return;
        }

        // Freeform legs are rebuilt onto a new workspace at the analysis price, with the symbol,
        // strike, mid premium and custom entry price scaled by the same factor.
        var ws = OptionStrategyWorkspace.Empty(_workspace.Underlying, _chain.AnalysisUnderlyingPrice);
        foreach (var leg in _workspace.Legs)
            ws = ws.AddLeg(leg with
            {
                Symbol = TsetmcDisplayUnit.RescaleSymbol(leg.Symbol, factor),
                Strike = leg.Strike * factor,
                MidPremium = leg.MidPremium * factor,
                CustomEntryPrice = leg.CustomEntryPrice * factor
            });
        // سهم پای راهبرد نیست: قیمتش جداگانه با همان عامل مقیاس می‌شود.
        _workspace = ws with { Stock = _workspace.Stock is null ? null : _workspace.Stock with {Price = _workspace.Stock.Price * factor} };
        Recompute();
    }

    public decimal ContractSize => _chain.AnalysisContracts
        .Select(c => c.ContractSize)
        .FirstOrDefault(s => s is > 0m) ?? 1m;

    /// <summary>
    /// عدد سمت راست ردیف نماد قرارداد = تعداد قرارداد (بورس ایران)، نه حجم سهم:
    /// برچسب و یادداشت باید همین را بگویند.
    /// </summary>
    public string QuantityLabelText => IsViewOnly ? "تعداد قرارداد:" : "حجم ساختار:";

    public string ViewOnlyNoteText
    {
        get
        {
            if (!IsViewOnly) return "";
            var contractSize = _chain.AnalysisContracts
                .Select(c => c.ContractSize)
                .FirstOrDefault(s => s is > 0m);
            // When no contract size is known, the note says that amounts are per share and not per
            // whole contract.
            var size = contractSize is { } k
                ? $"هر قرارداد {k.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} سهم است و همهٔ مبالغ به {MoneyUnitName} و برای کل قراردادهاست."
                : $"اندازهٔ قرارداد از سرور نیامد؛ مبالغ به {MoneyUnitName} و برای یک سهم است.";
            return $"بورس ایران فقط نمایش است و سفارشی ثبت نمی‌شود. {size} کارمزد معاملات بورس در اعداد نیست.";
        }
    }

    /// <summary>
    /// The plan's settle coin is preferred when it is non-empty. Otherwise the workspace's coin is
    /// used.
    /// </summary>
    private string Suffix => (_plan?.SettleCoin is { Length: > 0 } planCoin ? planCoin : _workspace.SettleCoin) switch
    {
        // تسویه روی ایران همیشه ریال است و حتی وقتی واحد تحلیل خوانده نشده
        // این را داشته باش، نه کلمهٔ خامی مثل "IRR".
        "IRR" => " " + (_chain.AnalysisMoneyUnit ?? "ریال"),
        { Length: > 0 } coin => $" {coin}",
        _ => " نامشخص"
    };

    #region Execution state

    public bool IsExecuting
    {
        get => _isExecuting;
        // CanApply depends on this flag and must be re-raised whenever it changes.
        private set { if (SetProperty(ref _isExecuting, value)) OnPropertyChanged(nameof(CanApply)); }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set { if (SetProperty(ref _statusMessage, value)) OnPropertyChanged(nameof(HasStatusMessage)); }
    }

    public string StatusColor { get => ThemeColor.Fg(_statusColor); private set => SetProperty(ref _statusColor, value); }
    public bool HasStatusMessage => !string.IsNullOrEmpty(_statusMessage);

    /// <summary>
    /// گزارش اجرای آخرین تلاش، به‌ترتیب پا. همهٔ ردیف‌های موفق ⇒ ساختار گرفت؛
    /// برخی ⇒ جزئی.
    /// </summary>
    public ObservableCollection<OptionLegExecution> LastExecution { get; } = new();
    public bool HasExecutionResult => LastExecution.Count > 0;


    /// <summary>
    /// اجرا فقط وقتی ممکن است که حالت فقط‌نمایش نباشد، اجرایی در جریان نباشد، پلن
    /// اجراپذیر و معیارها آماده باشند و هیچ پایی کنار گذاشته نشده باشد.
    /// </summary>
    public bool CanApply => !IsViewOnly && !IsExecuting && _plan is { IsExecutable: true } && _metrics is not null
        && _workspace.ExcludedLegCount == 0;

    #endregion

    /// <summary>برای تست‌ها و کنترل: چک تأیید جایگزین دیالوگ.</summary>
    public Func<OptionStrategyConfirmation, bool>? ConfirmAction { get; set; }
    /// <summary>میزبان باز/بستن ویرایشگر پا.</summary>
    public Func<OptionLegEditorViewModel, bool>? LegEditorHost { get; set; }
    /// <summary>تزریق‌شده از خارج (برنامه/تست‌ها) برای نوشتن و خواندن clipboard.</summary>
    public Action<string>? ClipboardWriter { get; set; }
    public Func<string>? ClipboardReader { get; set; }

    public RelayCommand AutoSuggestCommand { get; }
    public RelayCommand<object> SetWidthCommand { get; }

    public AsyncRelayCommand ApplyCommand { get; }
    public RelayCommand<OptionBuilderLegRow> OpenLegEditorCommand { get; }
    public RelayCommand<OptionBuilderLegRow> ToggleLegExcludedCommand { get; }
    public RelayCommand<OptionBuilderLegRow> RemoveLegCommand { get; }

    public RelayCommand CopyStructureLinkCommand { get; }
    public RelayCommand LoadStructureLinkCommand { get; }
    public RelayCommand ClearWorkspaceCommand { get; }

    public RelayCommand<object> SetMatrixViewCommand { get; }

    public IReadOnlyList<int> WidthPresets { get; } = new[] { 2, 5, 10, 25, 50, 100 };

    #region Slots & driving

    /// <summary>
    /// با عوض شدن راهبرد، سلات‌های سررسید و قیمت اعمال از نو ساخته می‌شوند؛
    /// بدون راهبرد انتخاب‌شده سلات‌ها خالی و پلن بازسازی می‌شود.
    /// </summary>
    private void RebuildSlots()
    {
        // With no strategy the slots are emptied, but the plan is still rebuilt so that stale
        // outputs are cleared.
        if (_selectedStrategy is not { } def)
        {
            ExpirySlots.Clear();
            StrikeSlots.Clear();
            RebuildPlan();
            return;
        }

        // Filling the slots triggers change callbacks, so rebuilds are suppressed until expiries
        // and strikes are consistent. The finally block ensures suppression is always lifted.
        _suppressRebuild = true;
        try
        {
            ExpirySlots.Clear();
            for (var i = 0; i < def.ExpiryCount; i++)
                ExpirySlots.Add(new OptionStrategyExpirySlot(i, def.ExpiryLabels[i], OnExpirySlotChanged));

            StrikeSlots.Clear();
            for (var i = 0; i < def.StrikeCount; i++)
                StrikeSlots.Add(new OptionStrategyStrikeSlot(i, def.StrikeLabels[i], RebuildPlan));

            // Choices must be filled before seeding, because seeding selects items out of those
            // choice lists.
            SyncExpiryChoices();
            SeedExpiries(def);
            SyncStrikeChoices();
        }
        finally
        {
            _suppressRebuild = false;
        }
        EnsureTickersAsync(CancellationToken.None);
        AutoSuggestStrikes(); // پیشنهاد قیمت اعمال در لحظهٔ عوض کردن راهبرد
    }

    private void SyncExpiryChoices()
    {
        foreach (var slot in ExpirySlots)
        {
            // The previously selected date is kept only if it is still among the new chips.
            // Otherwise the selection becomes null.
            var keep = slot.Selected?.Date;
            slot.Choices.Clear();
            foreach (var c in _chain.ExpiryChips)
                slot.Choices.Add(c);
            if (keep is { } d)
                slot.Selected = slot.Choices.FirstOrDefault(c => c.Date == d);
        }
    }

    /// <summary>
    /// سلات اول = سررسید انتخاب‌شده در زنجیره؛ سلات‌های بعدی سررسیدهای پس از آن به
    /// ترتیب، و اگر سررسیدی نماند همان آخرین سررسید موجود.
    /// </summary>
    private void SeedExpiries(OptionStrategyDefinition def)
    {
        if (ExpirySlots.Count == 0 || _chain.ExpiryChips.Count == 0) return;
        var chips = _chain.ExpiryChips.ToList();
        // FindIndex returns -1 when the selected expiry is missing, and the Max turns that into 0,
        // the first chip.
        var start = Math.Max(0, chips.FindIndex(c => _chain.SelectedExpiry is { } s && c.Date == s));
        for (var i = 0; i < ExpirySlots.Count; i++)
        {
            // Extra slots are clamped to the last chip. With 3 chips, start 2 and 2 slots, both
            // slots get chip 2.
            var idx = Math.Min(start + i, chips.Count - 1);
            // Assigning only when the date differs avoids triggering unneeded change callbacks.
            if (ExpirySlots[i].Selected == null || ExpirySlots[i].Selected!.Date != chips[idx].Date)
                ExpirySlots[i].Selected = chips[idx];
        }
    }

    private void OnExpirySlotChanged(OptionStrategyExpirySlot slot)
    {
        if (_suppressRebuild) return;

        // سلات اول به سررسید انتخاب‌شدهٔ زنجیره گره خورده است.
        if (slot.Index == 0 && slot.Value is { } d && d != _chain.SelectedExpiry)
        {
            _chain.SelectedExpiry = d;
            _ = _chain.LoadLadderAsync();
        }
        EnsureTickersAsync(CancellationToken.None);
        SyncStrikeChoices();
        AutoSuggestStrikes();
    }

    private void SyncStrikeChoices()
    {
        if (_selectedStrategy is not { } def) return;
        // نزدیک‌ترین قیمت اعمال به قیمت کنونی برای علامت‌گذاری.
        var spot = NearestLadderStrike(_chain.AnalysisUnderlyingPrice);

        for (var slotIdx = 0; slotIdx < StrikeSlots.Count; slotIdx++)
        {
            // A strike slot takes the expiry of the first leg that uses it, or expiry slot 0 if no
            // leg does.
            var expiry = ExpiryForStrikeSlot(def, slotIdx);
            var strikes = StrikesFor(expiry);
            // The selection is matched by strike value, so a strike that is no longer listed
            // leaves the slot unselected.
            var keep = StrikeSlots[slotIdx].Selected?.Strike;

            StrikeSlots[slotIdx].Choices.Clear();
            foreach (var s in strikes)
                StrikeSlots[slotIdx].Choices.Add(new OptionStrikeChoice(s, s == spot){Name = StrikeChoiceName?.Invoke(def, slotIdx, expiry, s)});
            if (keep is { } k)
            {
                var match = StrikeSlots[slotIdx].Choices.FirstOrDefault(c => c.Strike == k);
                if (match is not null) StrikeSlots[slotIdx].Selected = match;
            }
        }
    }

    private DateOnly? ExpiryForStrikeSlot(OptionStrategyDefinition def, int strikeSlot)
    {
        var slotIdx = def.Legs.FirstOrDefault(l => l.StrikeSlot == strikeSlot)?.ExpirySlot ?? 0;
        // An expiry slot index past the current slot count gives a null expiry, which yields no
        // strikes.
        return slotIdx < ExpirySlots.Count ? ExpirySlots[slotIdx].Value : null;
    }

    private IReadOnlyList<decimal> StrikesFor(DateOnly? expiry) =>
        expiry is { } d
            ? _chain.AnalysisContracts
                .Where(c => c.AnalysisSymbol is not null && c.AnalysisSymbol.ExpiryDate == d)
                .Select(c => c.AnalysisSymbol!.Strike)
                .Distinct()
                .OrderBy(s => s)
                .ToList()
            : Array.Empty<decimal>();

    private decimal NearestLadderStrike(decimal price)
    {
        // A non-positive price has no nearest strike. Zero is returned, and since StrikesFor only
        // returns strikes from contracts, none of them is marked.
        if (price <= 0m) return 0m;
        var strikes = StrikesFor(ExpirySlots.FirstOrDefault()?.Value ?? _chain.SelectedExpiry);
        // On a tie, OrderBy is stable and keeps the lower strike, because the list is sorted
        // ascending.
        return strikes.Count == 0 ? 0m : strikes.OrderBy(s => Math.Abs(s - price)).First();
    }

    #endregion

    public bool KeepSuggestedStrikesApart { get; set; }
}
