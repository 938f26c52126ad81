namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// سیاست کارمزد به‌صورت تزریقی (Data-Driven) ادرس‌پذیر شده است.
/// </summary>
public sealed partial record OptionFeePolicy
{
    // Documented default fee caps and delivery rate.
    public const decimal DocumentedTradingFeeCap = 0.07m;
    /// <summary>
    /// The delivery cap applies to intrinsic value at expiry, not to the option premium.
    /// </summary>
    public const decimal DocumentedDeliveryFeeCap = 0.125m;
    public const decimal DocumentedDeliveryRate = 0.00015m;

    // Binance options caps and exercise rate. OptionFeeCalculator applies
    // min(rate × underlying, cap × optionPrice) with the caps below.
    public const decimal BinanceTradingFeeCap = 0.10m;
    /// <summary>
    /// The exercise rate equals the documented delivery rate; only the caps differ between the two
    /// presets.
    /// </summary>
    public const decimal BinanceExerciseRate = 0.00015m;
    public const decimal BinanceExerciseFeeCap = 0.10m;

    /// <summary>
    /// A null rate means the policy cannot price that style; RateFor throws rather than assuming
    /// zero.
    /// </summary>
    public decimal? TakerRate { get; init; }
    public decimal? MakerRate { get; init; }
    public decimal? DeliveryRate { get; init; }

    /// <summary>سقف (کپ) هزینه برای کارمزد TRADING روی هر قرارداد × تعداد (نا‑null = سقف نرمالیزه شده).</summary>
    public decimal? TakerFeeCap { get; init; }
    public decimal? MakerFeeCap { get; init; }
    /// <summary>سقف (کپ) هزینه مخصوص فرآیند نهایی اعمال انقضا (Exercise/Expiry) روی Intrinsic Value خواهیم داشت.</summary>
    public decimal? DeliveryFeeCap { get; init; }

    /// <summary>
    /// Caps default to the documented values, while a null cap passed explicitly stays null and
    /// later makes CapFor throw or DeliveryFee return null.
    /// </summary>
    public static OptionFeePolicy FromRates(decimal? takerRate, decimal? makerRate, decimal? deliveryRate, decimal? takerCap = DocumentedTradingFeeCap, decimal? makerCap = DocumentedTradingFeeCap, decimal? deliveryCap = DocumentedDeliveryFeeCap)
    {
        if (takerRate is < 0m) throw new ArgumentOutOfRangeException(nameof(takerRate), takerRate, "نرخ Taker منفی است — داده خراب.");
        // Maker rates may be negative down to -1, so a rebate can exceed zero but never more than
        // the full index-based amount.
        if (makerRate is < -1m) throw new ArgumentOutOfRangeException(nameof(makerRate), makerRate, "نرخ Maker زیر ۱۰۰٪ ربیت است — داده خراب.");
        if (deliveryRate is < 0m) throw new ArgumentOutOfRangeException(nameof(deliveryRate), deliveryRate, "نرخ تسویه منفی است — داده خراب.");
        // Any one negative cap fails here, and the exception always names takerCap even when
        // another cap is at fault.
        if (takerCap is < 0m || makerCap is < 0m || deliveryCap is < 0m)
            throw new ArgumentOutOfRangeException(nameof(takerCap), "سقف کارمزد منفی است — داده خراب.");

        return new OptionFeePolicy
        {
            TakerRate = takerRate,
            MakerRate = makerRate,
            DeliveryRate = deliveryRate,
            TakerFeeCap = takerCap,
            MakerFeeCap = makerCap,
            DeliveryFeeCap = deliveryCap
        };
    }

    /// <summary>ایجاد اختیار معاملات بایننس بصورت پیش فرض (Default) با کپ ثابت 0.10.</summary>
    public static OptionFeePolicy FromBinanceAccountRates(decimal takerRate, decimal makerRate)
        => FromRates(takerRate, makerRate, BinanceExerciseRate, BinanceTradingFeeCap, BinanceTradingFeeCap, BinanceExerciseFeeCap);

    /// <summary>
    /// Builds a policy from account-sourced rates with the documented caps:
    /// trading cap defaults to 0.07; delivery rate 0.00015, capped at 0.125 of intrinsic value.
    /// </summary>
    public static OptionFeePolicy FromAccountRates(decimal takerRate, decimal makerRate, decimal? tradingFeeCap = DocumentedTradingFeeCap)
        => FromRates(
            takerRate,
            makerRate,
            deliveryRate: DocumentedDeliveryRate,
            takerCap: tradingFeeCap ?? DocumentedTradingFeeCap,
            makerCap: tradingFeeCap ?? DocumentedTradingFeeCap,
            deliveryCap: DocumentedDeliveryFeeCap);

    /// <summary>نرخ تزریق‌شده Style/Type کارمزد؛ در نبود داده فاصله جای هزینه را غیرقابل محاسبه قلمداد می‌کند.</summary>
    public decimal RateFor(OptionFeeStyle style)
        => style switch
        {
            OptionFeeStyle.Taker => TakerRate ?? throw new InvalidOperationException("نرخ کارمزد Taker در سیاست تعریف نشده است."),
            OptionFeeStyle.Maker => MakerRate ?? throw new InvalidOperationException("نرخ کارمزد Maker در سیاست تعریف نشده است."),
            _ => throw new ArgumentOutOfRangeException(nameof(style), style, "سبک کارمزد ناشناخته.")
        };

    /// <summary>سقف تزریق‌شده Style/Type کارمزد؛ در نبود داده سقف ناموجود قلمداد می‌گردد.</summary>
    public decimal CapFor(OptionFeeStyle style)
        => style switch
        {
            OptionFeeStyle.Taker => TakerFeeCap ?? throw new InvalidOperationException("سقف کارمزد Taker در سیاست تعریف نشده است."),
            OptionFeeStyle.Maker => MakerFeeCap ?? throw new InvalidOperationException("سقف کارمزد Maker در سیاست تعریف نشده است."),
            _ => throw new ArgumentOutOfRangeException(nameof(style), style, "سبک کارمزد ناشناخته.")
        };

    /// <summary>
    /// These expose the nullable delivery settings unchanged; callers must treat null as
    /// uncomputable, not as zero.
    /// </summary>
    public decimal? DeliveryRateOrNull => DeliveryRate;
    public decimal? DeliveryFeeCapOrNull => DeliveryFeeCap;
}

/// <summary>
/// EntryFee is null when that leg's fee could not be computed.
/// </summary>
public sealed record OptionLegFeeEntry(string Symbol, decimal Quantity, decimal? EntryFee);

public sealed record OptionFeeReport
{
    public required OptionFeeStyle Style { get; init; }
    /// <summary>
    /// When false, the fee amounts may be null and Caveat explains what was missing.
    /// </summary>
    public required bool IsComplete { get; init; }
    public decimal? EntryFees { get; init; }
    public decimal? NetDebitWithFees { get; init; }
    public IReadOnlyList<OptionLegFeeEntry> Legs { get; init; } = [];
    public string? Caveat { get; init; }

    public static OptionFeeReport Incomplete(OptionFeeStyle style, string caveat)
        => new()
        {
            Style = style,
            IsComplete = false,
            Caveat = caveat
        };
}
