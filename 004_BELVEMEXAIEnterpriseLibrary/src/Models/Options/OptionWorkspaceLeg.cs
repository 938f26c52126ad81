using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// یک پای قابل‌ویرایش در استودیوی ساخت استراتژی.
///
/// این مدل واحدِ تصمیم‌گیری کاربر است: هر پا می‌تواند حذف/فعال، لانگ/شورت، 
/// پرمیوم بازار/دلخواه/میانگین را داشته باشد. محاسبهٔ ریسک و نمودار روی این 
/// مدل کار می‌کند.
///
/// <para>
/// قرارداد قیمت:
/// - MarketPremium همان Premium نشانی (بازار) است.
/// - MidPremium قیمت میانگین لحظه‌ای (mark) در زمان بارگذاری است.
/// - CustomEntryPrice اگر مقدار بگیرد، جایگزین قیمت مؤثر می‌شود.
/// </para>
///
/// <para>
/// قرارداد علامت:
/// Long => +1
/// Short => -1
/// P&amp;L = Sign * (Intrinsic(at expiry) - Effective Entry) * Quantity
/// </para>
/// </summary>
public sealed record OptionWorkspaceLeg
{
    /// <summary>
    /// A zero or negative CustomEntryPrice makes this false even when MarketPremium is positive,
    /// because the custom price always wins.
    /// </summary>
    public bool HasEntryPrice
        => EffectiveEntry > decimal.Zero;

    /// <summary>نماد Raw انتخاب‌شده توسط کاربر.</summary>
    public required string Symbol { get; init; }

    /// <summary>Long=0 / Short=1.</summary>
    public required OrderSide Side { get; init; }

    /// <summary>تعداد پا (&gt;0).</summary>
    public required decimal Quantity { get; init; }

    /// <summary>
    /// قیمت دلخواه. در صورت null بودن، قیمت بازار به‌کار می‌رود.
    /// </summary>
    public decimal? CustomEntryPrice { get; init; }

    /// <summary>قیمت بازار نشانی.</summary>
    public decimal MarketPremium { get; init; }

    /// <summary>قیمت میانگین لحظه‌ای در زمان بارگذاری.</summary>
    public decimal MidPremium { get; init; }

    /// <summary>
    /// پای حذف‌شده: در محاسبات ریسک/سود حضور ندارد.
    /// </summary>
    public bool Excluded { get; init; }

    /// <summary>
    /// These default to empty or zero; Create fills them from the parsed symbol, and FromPlanLeg
    /// copies them from the plan leg.
    /// </summary>
    public string Underlying { get; init; } = "";
    public DateOnly Expiry { get; init; }
    public decimal Strike { get; init; }
    public OptionType Type { get; init; }
    public string SettleCoin { get; init; } = "";

    /// <summary>
    /// Bid, Ask, Mark and the greeks are stored for display and analysis only. Entry price, cost
    /// and payoff never read them.
    /// </summary>
    public decimal Bid { get; init; }
    public decimal Ask { get; init; }
    public decimal Mark { get; init; }

    public decimal Delta { get; init; }
    public decimal Gamma { get; init; }
    public decimal Vega { get; init; }
    public decimal Theta { get; init; }
    public decimal MarkIv { get; init; }

    /// <summary>
    /// نرخ کارمزد تحویل اختیار (در صورت نبود، null).
    /// </summary>
    public decimal? DeliveryFeeRate { get; init; }

    /// <summary>
    /// Any side other than Buy counts as short here, so Sign is never zero; Create rejects other
    /// values, but FromPlanLeg and the record initializer do not.
    /// </summary>
    public int Sign
        => Side is OrderSide.Buy
            ? 1
            : -1;

    /// <summary>
    /// This is true only for Buy.
    /// </summary>
    public bool IsLong
        => Sign > 0;

    /// <summary>
    /// قیمت مؤثر نشانی برای محاسبه: CustomEntryPrice ?? MarketPremium.
    /// این مقدار قبل از اعمال Sign است.
    /// </summary>
    public decimal EffectiveEntry
        => CustomEntryPrice ?? MarketPremium;

    /// <summary>ارزش درونی اختیار در قیمت سررسید برای پای فعلی.</summary>
    public decimal IntrinsicAt(decimal spot)
        => Type is OptionType.Call
            ? Math.Max(spot - Strike, decimal.Zero)
            : Math.Max(Strike - spot, decimal.Zero);

    /// <summary>
    /// سود/زیان سررسیدی این پا، پس از کسر پرمیوم نشانی.
    ///
    /// Sign * (Intrinsic - EffectiveEntry) * Quantity
    /// </summary>
    public decimal PayoffAt(decimal spot)
        => Sign * (IntrinsicAt(spot) - EffectiveEntry) * Quantity;

    /// <summary>جریان نقدی ورودی برای این پا (منفی=دریافت، مثبت=پرداخت).</summary>
    public decimal SignedEntryCost
        => Sign * EffectiveEntry * Quantity;

    /// <summary>تبدیل به شکل پای مورد استفاده در تحلیل.</summary>
    public OptionLegShape Shape
        => new(Side, Type, Strike, Expiry, Quantity);

    /// <summary>
    /// Example: a sell of 2 at a market premium of 50 gives SignedEntryCost = -1 * 50 * 2 = -100,
    /// which is cash received. For a put with strike 1000 and spot 900, PayoffAt = -1 * (100 - 50)
    /// * 2 = -100.
    /// </summary>
    public static OptionWorkspaceLeg Create(
        string symbol,
        OrderSide side,
        decimal quantity,
        decimal marketPremium = decimal.Zero,
        decimal? customEntryPrice = null,
        decimal bid = decimal.Zero,
        decimal ask = decimal.Zero,
        decimal mark = decimal.Zero,
        decimal delta = decimal.Zero,
        decimal gamma = decimal.Zero,
        decimal vega = decimal.Zero,
        decimal theta = decimal.Zero,
        decimal markIv = decimal.Zero,
        decimal midPremium = decimal.Zero,
        decimal? deliveryFeeRate = null,
        string? underlyingLabel = null)
    {
        // Zero and negative sizes are rejected. The direction of a leg comes only from Side, so
        // Quantity must stay positive for Sign to mean anything.
        if (quantity <= decimal.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(quantity), quantity, "حجم پا باید بزرگ‌تر از صفر باشد.");
        }

        // This guards against enum values cast from integers. Without it, every unknown value
        // would be treated as short by Sign.
        if (side is not OrderSide.Buy and not OrderSide.Sell)
        {
            throw new ArgumentException($"سمت نامعتبر: {side}.", nameof(side));
        }

        // A venue-only reading is tried first, and the general symbol parser is used only when it
        // returns null. Symbol stores the parsed Raw form, which may differ from the text passed
        // in.
        var instrument = OptionAnalysisSymbol.ReadVenueOnly(symbol, underlyingLabel)
                         ?? OptionSymbol.Parse(symbol);
        return new OptionWorkspaceLeg
        {
            Symbol = instrument.Raw,
            Side = side,
            Quantity = quantity,
            CustomEntryPrice = customEntryPrice,
            MarketPremium = marketPremium,
            MidPremium = midPremium,
            Underlying = instrument.Underlying,
            Expiry = instrument.ExpiryDate,
            Strike = instrument.Strike,
            Type = instrument.Type,
            SettleCoin = instrument.SettleCoin,
            Bid = bid,
            Ask = ask,
            Mark = mark,
            Delta = delta,
            Gamma = gamma,
            Vega = vega,
            Theta = theta,
            MarkIv = markIv,
            DeliveryFeeRate = deliveryFeeRate,
        };
    }

    /// <summary>تبدیل از پای ذاتیِ پلن/استراتژی (Symbol/Underlying/Side/Strike/…).</summary>
    public static OptionWorkspaceLeg FromPlanLeg(OptionStrategyLeg leg)
    {
        // Unlike Create, this copies Quantity and Side without checking them. CustomEntryPrice
        // stays null, so the entry is the plan's Premium.
        ArgumentNullException.ThrowIfNull(leg);
        return new OptionWorkspaceLeg
        {
            Symbol = leg.Symbol,
            Side = leg.Side,
            Quantity = leg.Quantity,
            MarketPremium = leg.Premium,
            MidPremium = leg.MidPremium,
            Underlying = leg.Underlying,
            Expiry = leg.Expiry,
            Strike = leg.Strike,
            Type = leg.Type,
            SettleCoin = leg.SettleCoin,
            Bid = leg.Bid,
            Ask = leg.Ask,
            Mark = leg.Mark,
            Delta = leg.Delta,
            Gamma = leg.Gamma,
            Vega = leg.Vega,
            Theta = leg.Theta,
            MarkIv = leg.MarkIv,
            DeliveryFeeRate = leg.DeliveryFeeRate,
        };
    }

    /// <summary>سمت را برعکس می‌کند.</summary>
    public OptionWorkspaceLeg WithFlippedSide()
    {
        // Only Side changes; CustomEntryPrice, premiums and greeks carry over unchanged, so a
        // flipped leg keeps the same EffectiveEntry and its SignedEntryCost and PayoffAt simply
        // change sign.
        return this with
        {
            Side = Side is OrderSide.Buy
                ? OrderSide.Sell
                : OrderSide.Buy,
        };
    }
}
