namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>میز کار ساختار (P1.1): لیست مستقل پاها + فیلترها که <c>ExchangeCoinGood</c> تک‌داراییست.</summary>
public sealed record OptionStrategyWorkspace
{
    /// <summary>سقف عرفی تعداد پای یک ساختار.</summary>
    public const int MaxLegs = 8;

    /// <summary>دارایی پایه مشترک میز کار.</summary>
    public required string Underlying { get; init; }
    public decimal UnderlyingPrice { get; init; }

    /// <summary>ارز تسویهٔ مشترک میز کار (Open 0.3: USDT مشترک بین پاها).</summary>
    public string SettleCoin { get; init; } = "";

    public IReadOnlyList<OptionWorkspaceLeg> Legs { get; init; } = [];
    public OptionStockLeg? Stock { get; init; }

    /// <summary>پاهای فعال (حذف‌شده‌ها با فیلتر Excluded کنار می‌روند).</summary>
    public IReadOnlyList<OptionWorkspaceLeg> ActiveLegs => Legs.Where(l => !l.Excluded).ToList();

    /// <summary>
    /// Counts legs marked Excluded; RemoveLeg deletes a leg outright and does not show up here.
    /// </summary>
    public int ExcludedLegCount => Legs.Count - ActiveLegs.Count;

    /// <summary>تک‌سررسید = تمام پاهای فعال یک سررسید.</summary>
    public bool IsSingleExpiry => ActiveLegs.Select(l => l.Expiry).Distinct().Count() <= 1;

    public static OptionStrategyWorkspace Empty(string underlying, decimal underlyingPrice = 0m) =>
        string.IsNullOrWhiteSpace(underlying)
            ? throw new ArgumentException("دارایی پایه نمی‌تواند خالی باشد.", nameof(underlying))
            : new OptionStrategyWorkspace
            {
                Underlying = underlying.Trim().ToUpperInvariant(),
                UnderlyingPrice = underlyingPrice
            };

    /// <summary>افزودن پا. قرارداد تکراری (symbol) حجمش با پای موجود جمع می‌شود؛ سررسید/ارز تسویهٔ
    /// ناسازگار یا 8 پای پر رد می‌شوند.</summary>
    public OptionStrategyWorkspace AddLeg(OptionWorkspaceLeg leg)
    {
        ArgumentNullException.ThrowIfNull(leg);
        var legs = new List<OptionWorkspaceLeg>(Legs);
        // When the workspace is already full, a leg matching an existing symbol and side is still
        // accepted, because it merges into that leg instead of adding a ninth.
        if (legs.Count >= MaxLegs && !legs.Any(existing => SameContractAndSide(existing, leg)))
            throw new InvalidOperationException($"سقف {MaxLegs} پای پر شده است.");
        EnsureFits(leg);
        // Matching is by symbol, ignoring case, plus side; the same contract on the opposite side
        // stays a separate leg, so a long and a short of one symbol can sit side by side.
        var mergeIndex = legs.FindIndex(existing => SameContractAndSide(existing, leg));
        if (mergeIndex >= 0)
            legs[mergeIndex] = legs[mergeIndex] with { Quantity = legs[mergeIndex].Quantity + leg.Quantity };
        else
            legs.Add(leg);
        // SettleCoin is always taken from the first leg, which EnsureFits has already checked
        // against every non-excluded leg.
        return this with { Legs = legs, SettleCoin = legs[0].SettleCoin };
    }

    public OptionStrategyWorkspace RemoveLeg(int index)
    {
        EnsureIndex(index);
        var legs = Legs.ToList();
        legs.RemoveAt(index);
        // SettleCoin keeps its last value even when the final leg is removed.
        return this with { Legs = legs };
    }

    /// <summary>وارونه‌کردن پا Long↔Short (فلیپ).</summary>
    public OptionStrategyWorkspace FlipLeg(int index)
    {
        EnsureIndex(index);
        var legs = Legs.ToList();
        legs[index] = legs[index].WithFlippedSide();
        return this with { Legs = legs };
    }

    /// <summary>سوییچ نوع Call↔Put روی همان پا با حفظ Side/حجم/Excluded (قیمت ورود دستی حذف می‌شود).</summary>
    public OptionStrategyWorkspace SwitchType(int index, OptionWorkspaceLeg replacement)
    {
        ArgumentNullException.ThrowIfNull(replacement);
        EnsureIndex(index);
        var original = Legs[index];
        if (replacement.Type == original.Type)
            throw new ArgumentException("نوع پا جایگزین باید مخالف پا فعلی باشد (Switch، نه Replace).", nameof(replacement));
        // Expiry must match as well, so a type switch cannot also move the leg to another date;
        // use ChangeExpiry for that.
        EnsureSameContractIdentity(original, replacement, nameof(replacement));
        var legs = Legs.ToList();
        // Only type differs from the original; side, quantity and exclusion carry over, and a
        // manual entry price is dropped because it was set for the old contract.
        legs[index] = replacement with { Side = original.Side, Quantity = original.Quantity, Excluded = original.Excluded, CustomEntryPrice = null };
        return this with { Legs = legs };
    }

    /// <summary>تغییر سررسید روی همان پا با حفظ Side/حجم/Excluded (قیمت ورود دستی حذف می‌شود).
    /// قرارداد جدید باید همان underlying/استرایک/نوع/تسویه باشد ولی سررسید متفاوت داشته باشد.</summary>
    public OptionStrategyWorkspace ChangeExpiry(int index, OptionWorkspaceLeg replacement)
    {
        ArgumentNullException.ThrowIfNull(replacement);
        EnsureIndex(index);
        var original = Legs[index];
        if (replacement.Expiry == original.Expiry)
            throw new ArgumentException("سررسید پا جایگزین باید متفاوت باشد.", nameof(replacement));
        if (replacement.Underlying != original.Underlying || replacement.Strike != original.Strike ||
            replacement.Type != original.Type || replacement.SettleCoin != original.SettleCoin)
        {
            throw new ArgumentException("پای جایگزین باید همان underlying/استرایک/نوع/تسویه باشد و فقط سررسیدش عوض شود.", nameof(replacement));
        }
        var legs = Legs.ToList();
        legs[index] = replacement with { Side = original.Side, Quantity = original.Quantity, Excluded = original.Excluded, CustomEntryPrice = null };
        return this with { Legs = legs };
    }

    /// <summary>جایگزینی کامل یک پا.</summary>
    public OptionStrategyWorkspace ReplaceLeg(int index, OptionWorkspaceLeg replacement)
    {
        ArgumentNullException.ThrowIfNull(replacement);
        EnsureIndex(index);
        // ignoreIndex leaves the replaced leg out of the settle-coin check, so a workspace whose
        // only leg is being swapped can take a new coin.
        EnsureFits(replacement, ignoreIndex: index);
        var legs = Legs.ToList();
        legs[index] = replacement;
        return this with { Legs = legs };
    }

    public OptionStrategyWorkspace SetQuantity(int index, decimal quantity)
    {
        // Zero and negative sizes are rejected; side, not the sign of quantity, carries direction.
        if (quantity <= 0m) throw new ArgumentOutOfRangeException(nameof(quantity), quantity, "حجم پا باید بزرگ‌تر از صفر باشد.");
        EnsureIndex(index);
        var legs = Legs.ToList();
        legs[index] = legs[index] with { Quantity = quantity };
        return this with { Legs = legs };
    }

    public OptionStrategyWorkspace SetCustomEntry(int index, decimal? price)
    {
        // Null clears the manual entry price; only non-null values of zero or less are rejected.
        if (price is <= 0m) throw new ArgumentOutOfRangeException(nameof(price), price, "قیمت ورود دستی باید بزرگ‌تر از صفر باشد.");
        EnsureIndex(index);
        var legs = Legs.ToList();
        legs[index] = legs[index] with { CustomEntryPrice = price };
        return this with { Legs = legs };
    }

    public OptionStrategyWorkspace SetExcluded(int index, bool excluded)
    {
        EnsureIndex(index);
        var legs = Legs.ToList();
        legs[index] = legs[index] with { Excluded = excluded };
        return this with { Legs = legs };
    }

    private void EnsureIndex(int index)
    {
        if (index < 0 || index >= Legs.Count)
            throw new ArgumentOutOfRangeException(nameof(index), index, $"اندیس پا بیرون بازه است (۰ تا {Legs.Count - 1}).");
    }

    /// <summary>اعتبارسنجی پای ورودی: underlying یکی و ارز تسویه همسان با بقیهٔ پاهای فعال.</summary>
    private void EnsureFits(OptionWorkspaceLeg leg, int ignoreIndex = -1)
    {
        // The comparison is ordinal and case-sensitive, while Empty upper-cases the workspace's
        // underlying, so legs must carry the upper-case form to fit.
        if (leg.Underlying != Underlying)
            throw new ArgumentException($"پا متعلق به {leg.Underlying} است ولی میز کار {Underlying} است.", nameof(leg));
        for (var i = 0; i < Legs.Count; i++)
        {
            // Excluded legs are skipped, so a leg with a different settle coin can be added while
            // the only conflicting legs are excluded; re-including them later is not checked
            // again.
            if (i == ignoreIndex || Legs[i].Excluded) continue;
            if (Legs[i].SettleCoin != leg.SettleCoin)
            {
                throw new ArgumentException(
                    $"ارز تسویهٔ پا ({leg.SettleCoin}) با بقیهٔ میز ({Legs[i].SettleCoin}) فرق دارد — " +
                    "ساختار چندتسویه‌ای معنا ندارد.", nameof(leg));
            }
        }
    }

    private static void EnsureSameContractIdentity(OptionWorkspaceLeg original, OptionWorkspaceLeg replacement, string paramName)
    {
        if (replacement.Underlying != original.Underlying || replacement.Strike != original.Strike ||
            replacement.Expiry != original.Expiry || replacement.SettleCoin != original.SettleCoin)
        {
            throw new ArgumentException(
                "پای جایگزین باید همان underlying/استرایک/سررسید/تسویه باشد و فقط نوعش عوض شود.", paramName);
        }
    }

    private static bool SameContractAndSide(OptionWorkspaceLeg a, OptionWorkspaceLeg b) =>
        string.Equals(a.Symbol, b.Symbol, StringComparison.OrdinalIgnoreCase) && a.Side == b.Side;
}

/// <summary>یک خانهٔ ماتریس زمانی: مقدار PnL یک (قیمت underlying × زمان).
/// قابل محاسبه ⇒ <see cref="Pnl"/> عدد؛ در غیر این صورت Pnl خالی و خانه ناقص است.</summary>
public sealed record OptionTimeMatrixCell(decimal? Pnl, decimal? ContractValue)
{
    /// <summary>خانهٔ ناقص (بدون PnL و ارزش قرارداد).</summary>
    public static readonly OptionTimeMatrixCell Incomplete = new(null, null);
    /// <summary>
    /// A cell counts as complete once it has a PnL, even if ContractValue is null.
    /// </summary>
    public bool IsComplete => Pnl.HasValue;
}

/// <summary>ماتریس زمانی PnL: استرایک‌ها در محور عمودی و تاریخ‌ها در محور افقی.</summary>
public sealed record OptionTimeMatrix
{
    public required DateOnly AsOf { get; init; }
    public required decimal Spot { get; init; }
    /// <summary>استرایک‌ها (محور عمودی).</summary>
    public required IReadOnlyList<decimal> Strikes { get; init; }
    /// <summary>تاریخ‌ها (محور افقی).</summary>
    public required IReadOnlyList<DateOnly> Dates { get; init; }
    /// <summary>سلول‌ها؛ [i,j] = Strike[i] در Date[j].</summary>
    public required OptionTimeMatrixCell[,] Cells { get; init; }
    public required bool IsComplete { get; init; }
    public required int IncompleteCellCount { get; init; }
    /// <summary>توضیح کاستی ماتریس.</summary>
    public string? Caveat { get; init; }
    public bool IsFeeAdjusted { get; init; }
    public string? FeeNote { get; init; }

    /// <summary>
    /// The first index picks a strike row, the second a date column; out-of-range indices throw
    /// from the array.
    /// </summary>
    public OptionTimeMatrixCell At(int strikeIndex, int dateIndex) => Cells[strikeIndex, dateIndex];
}
