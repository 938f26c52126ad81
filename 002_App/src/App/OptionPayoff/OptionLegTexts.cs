/*
 * Supplies Persian wording for the stock leg of an option strategy: fixed texts saying which side
 * of the order book prices the stock, that stock fees are not included, and why a strategy with a
 * stock leg cannot be built. The helpers pick a localized title and note by order side, and format
 * a one-line stock-leg description from its side, share count, underlying, price and quantity.
 */
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Localization;

namespace App.OptionPayoff;

/// <summary>
/// متن‌های فارسی مربوط به پایه‌ی سهم در استراتژی‌های اختیار.
/// </summary>
internal static class OptionLegTexts
{
    public const string Basis = "بهترین قیمت فروش سهم (سرخط عرضه)";
    public const string SellBasis = "بهترین قیمت خرید سهم (سرخط تقاضا)";
    public const string FeeNote = "کارمزد خرید سهم لحاظ نشده";
    public const string SellFeeNote = "کارمزد فروش سهم لحاظ نشده";
    /// <summary>
    /// Each reason matches one missing price: no bids blocks a stock sell, no asks blocks a stock
    /// buy, and an unread book blocks both.
    /// </summary>
    public const string NoBuyerReason = "صف خرید سهم خالی است (سهم در صف فروش است)؛ قیمت قابل معامله برای فروش سهم نیست و استراتژی با فروش سهم ساخته نمی\u200Cشود.";
    public const string NoSellerReason = "صف فروش سهم خالی است (سهم در صف خرید است)؛ قیمت قابل معامله نیست و استراتژی با پایهٔ سهم ساخته نمی\u200Cشود.";
    public const string NoBookReason = "سرخط عرضهٔ سهم پایه هنوز خوانده نشده؛ استراتژی با پایهٔ سهم بدون قیمت قابل معامله ساخته نمی\u200Cشود.";

    /// <summary>عنوان مبنای قیمت برای سمت معامله.</summary>
    public static string GetSideTitle(BELVEMEX.AI.Enterprise.Library.Enums.OrderSide side)
        => side == BELVEMEX.AI.Enterprise.Library.Enums.OrderSide.Sell ? StringTable.fv() : StringTable.fV();

    /// <summary>یادداشت مربوط به سمت معامله.</summary>
    public static string GetSideNote(BELVEMEX.AI.Enterprise.Library.Enums.OrderSide side)
        => side == BELVEMEX.AI.Enterprise.Library.Enums.OrderSide.Sell ? StringTable.fW() : StringTable.dS();

    /// <summary>شرح یک پایه‌ی سهم همراه با تعداد.</summary>
    public static string DescribeStockLeg(OptionStockLeg leg, string qty)
    {
        // Any side other than Buy, Sell included, gets the second label.
        string side = leg.Side == BELVEMEX.AI.Enterprise.Library.Enums.OrderSide.Buy ? StringTable.dQ() : StringTable.dp();
        // Shares and price use invariant culture, so separators do not follow the user's locale.
        // TrimEnd binds only to the second interpolated string, so it strips trailing whitespace
        // where qty ends the text, for example when qty is empty.
        return $"{side}{StringTable.StringEntry034()}{leg.Shares.ToString(StringTable.StringEntry328(), System.Globalization.CultureInfo.InvariantCulture)}{StringTable.dq()}"
               + $"{leg.Underlying}{StringTable.fw()}{leg.Price.ToString(StringTable.StringEntry328(), System.Globalization.CultureInfo.InvariantCulture)}{StringTable.StringEntry034()}{qty}".TrimEnd();
    }
}
