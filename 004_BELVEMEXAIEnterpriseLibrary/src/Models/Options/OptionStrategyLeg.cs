using System;
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// One planned option leg; signed amounts take +1 for Buy and -1 for any other side, so a sold leg
/// shows negative cost and inverted payoff.
/// </summary>
public sealed record OptionStrategyLeg
{
    public required string Symbol { get; init; }
    public required OrderSide Side { get; init; }
    public required OptionType Type { get; init; }
    public required decimal Strike { get; init; }
    public required DateOnly Expiry { get; init; }
    public required decimal Quantity { get; init; }
    public required decimal Premium { get; init; }
    public decimal MidPremium { get; init; }
    public string Underlying { get; init; } = "";
    public string SettleCoin { get; init; } = "";
    public decimal Mark { get; init; }
    public decimal Bid { get; init; }
    public decimal Ask { get; init; }
    public decimal Delta { get; init; }
    public decimal Gamma { get; init; }
    public decimal Vega { get; init; }
    public decimal Theta { get; init; }
    public decimal MarkIv { get; init; }
    public decimal OpenInterest { get; init; }
    public decimal Volume24h { get; init; }
    public DateTime? QuoteSourceUtc { get; init; }
    public decimal? DeliveryFeeRate { get; init; }
    public decimal MinOrderQty { get; init; }
    public decimal QtyStep { get; init; }
    public decimal TickSize { get; init; }

    public int Sign => Side == OrderSide.Buy ? 1 : -1;
    /// <summary>
    /// Example: selling 2 at premium 50 gives -1 × 50 × 2 = -100, a credit.
    /// </summary>
    public decimal SignedCost => Sign * Premium * Quantity;
    /// <summary>
    /// Stays zero while MidPremium is unset, since it defaults to 0 rather than to Premium.
    /// </summary>
    public decimal SignedMidCost => Sign * MidPremium * Quantity;

    /// <summary>
    /// ارزش ذاتی هر یک واحد قرارداد در نقطه <paramref name="spot"/>:
    /// <c>max(spot - K, 0)</c> برای Call و <c>max(K - spot, 0)</c> برای Put.
    /// </summary>
    public decimal IntrinsicAt(decimal spot) => Type == OptionType.Call
        ? Math.Max(spot - Strike, 0m)
        : Math.Max(Strike - spot, 0m);

    /// <summary>سود/زیان انقضای این پا در نقطهٔ <paramref name="spot"/> (با علامت).</summary>
    public decimal PayoffAt(decimal spot) => Sign * (IntrinsicAt(spot) - Premium) * Quantity;

    /// <summary>اسپرد ٪ دفتر: <c>(Ask-Bid) ÷ میانگین × 100</c>؛ بدون دفتر معتبر صفر.</summary>
    public decimal SpreadPercent => Bid > 0 && Ask > 0 && Ask >= Bid
        ? (Ask - Bid) / ((Ask + Bid) / 2m) * 100m
        : 0m;

    /// <summary>
    /// هزینهٔ عبور از اسپرد: فاصلهٔ پریمیوم تا میانهٔ دفتر برای کل پا.
    /// </summary>
    public decimal SpreadCostUsd => Math.Abs(Premium - MidPremium) * Quantity;
    /// <summary>
    /// A zero premium marks a leg with no usable price; negative premiums also fail.
    /// </summary>
    public bool HasExecutablePrice => Premium > 0m;
    /// <summary>
    /// Same condition SpreadPercent checks before dividing, so the mid it divides by is always
    /// positive.
    /// </summary>
    public bool HasBook => Bid > 0m && Ask > 0m && Ask >= Bid;

    /// <summary>برچسب این پا: سمت، مقدار و نماد کوتاه قرارداد.</summary>
    public string Label => $"{(Side == OrderSide.Buy ? "خرید" : "فروش")} {Quantity.ToString("0.####", CultureInfo.InvariantCulture)}× {OptionSymbol.ComposeShortLabel(Underlying, Strike, Type == OptionType.Call, Expiry).ToUpperInvariant()}";
    public string SideText => Side == OrderSide.Buy ? "خرید" : "فروش";
    public string TypeText => Type == OptionType.Call ? "CALL" : "PUT";
}
