/*
 * Turns one stock leg into display strings for a row of the quote grid. Each property is computed
 * on read from Stock, with numbers formatted in invariant culture and labels taken from the string
 * table. Columns that have no meaning for a stock, such as strike, expiry, IV and spread cost,
 * show one fixed placeholder entry. The leg's side and signed cost choose the prefixes, colors and
 * tooltip notes.
 */
namespace App.OptionPayoff;

using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.IranOption.Desk;
using System.Globalization;

/// <summary>مدل سطر یک پایهٔ سهمی در جدول معاملات.</summary>
internal sealed class OptionLegRow(OptionStockLeg Stock, string SignText)
{
    public OptionStockLeg Stock { get; } = Stock;

    public string SideText => Stock.Side is OrderSide.Buy ? Localization.StringTable.dQ() : Localization.StringTable.dp();

    public string NameText =>
        string.IsNullOrWhiteSpace(Stock.Underlying) ? Localization.StringTable.StringEntry329() : Stock.Underlying;

    public string TypeText => Localization.StringTable.fy();

    public string StrikeText => Localization.StringTable.StringEntry329();

    public string ExpiryText => Localization.StringTable.StringEntry329();

    public string QuantityText => Stock.Shares.ToString(Localization.StringTable.StringEntry328(), CultureInfo.InvariantCulture);

    /// <summary>
    /// A leg without a price shows the placeholder instead of a number.
    /// </summary>
    public string EntryText =>
        Stock.HasPrice ? Stock.Price.ToString(Localization.StringTable.StringEntry328(), CultureInfo.InvariantCulture) : Localization.StringTable.StringEntry329();

    public string EntrySourceText => $"{Stock.PriceBasis}{Localization.StringTable.StringEntry361()}{OptionLegTexts.GetSideNote(Stock.Side)}{Localization.StringTable.FQ()}";

    /// <summary>
    /// Buy legs put a marker before the price and sell legs put one after it. Because the text is
    /// built from EntryText, an unpriced row shows the placeholder with its marker.
    /// </summary>
    public string BidAskText => Stock.Side is not OrderSide.Sell
        ? Localization.StringTable.fZ() + EntryText
        : EntryText + Localization.StringTable.fz();

    public string IvText => Localization.StringTable.StringEntry329();

    /// <summary>
    /// Delta is the leg's sign written with the GA entry as its format.
    /// </summary>
    public string DeltaText => Stock.Sign.ToString(Localization.StringTable.GA(), CultureInfo.InvariantCulture);

    public string ThetaText => Localization.StringTable.GA();

    public string SpreadCostText => Localization.StringTable.StringEntry329();

    /// <summary>
    /// Zero or positive cost takes one prefix and negative cost takes another, followed by the
    /// absolute value. For example, -1500 prints the df prefix and then 1500.
    /// </summary>
    public string CostText => (Stock.SignedEntryCost >= 0m ? Localization.StringTable.StringEntry171() : Localization.StringTable.df()) +
        Math.Abs(Stock.SignedEntryCost).ToString(Localization.StringTable.StringEntry328(), CultureInfo.InvariantCulture);

    /// <summary>
    /// Only a strictly positive cost gets the Ga color. Zero gets the GB color, even though
    /// CostText gives zero the non-negative prefix.
    /// </summary>
    public string CostColor => Stock.SignedEntryCost > 0m
        ? ThemeColor.Fg(Localization.StringTable.Ga())
        : ThemeColor.Fg(Localization.StringTable.GB());

    /// <summary>
    /// Sell legs share the Ga color with positive costs; buy legs use Gb.
    /// </summary>
    public string SideColor => Stock.Side is not OrderSide.Buy
        ? ThemeColor.Fg(Localization.StringTable.Ga())
        : ThemeColor.Fg(Localization.StringTable.Gb());

    public double RowOpacity => 1;

    /// <summary>
    /// The tooltip joins the leg description, its price basis and its side note, and adds the Gc
    /// entry only for sell legs.
    /// </summary>
    public string RowTooltip =>
        $"{Localization.StringTable.GC()}{OptionLegTexts.DescribeStockLeg(Stock, SignText)}{Localization.StringTable.ds()}{Stock.PriceBasis}{Localization.StringTable.StringEntry361()}" +
        $"{OptionLegTexts.GetSideNote(Stock.Side)}{Localization.StringTable.ds()}" +
        (Stock.Side is OrderSide.Sell ? Localization.StringTable.Gc() : string.Empty) + Localization.StringTable.GD();
}
