/*
 * Wraps one option workspace leg as a read-only table row. The constructor fixes the leg, its
 * position, a display name and a whole-amounts flag. Every other property is computed from the leg
 * on each read, so the row shows the leg's current values without being rebuilt. Price and Amount
 * route all money formatting through that one flag.
 */
using System;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using System.Globalization;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models
{
    /// <summary>
    /// ردیف جدول پاهای اختیارمعامله در OptionBuilderWindow.
    /// </summary>
    public sealed class OptionBuilderLegRow
    {
        public OptionBuilderLegRow(
            OptionWorkspaceLeg leg,
            int index,
            string? exchangeName = null,
            bool wholeAmounts = false)
        {
            Leg = leg;
            Index = index;
            _whole = wholeAmounts;
            // A null, empty or whitespace-only exchange name is shown as a dash.
            NameText = string.IsNullOrWhiteSpace(exchangeName) ? "—" : exchangeName!;
        }

        // قالب مبالغ: عدد صحیح (wholeAmounts) یا کسری.
        private readonly bool _whole;

        /// <summary>
        /// Per-unit prices use Whole formatting when the flag is set and Premium formatting
        /// otherwise.
        /// </summary>
        private string Price(decimal v) => _whole ? OptionNumberFormat.Whole(v) : OptionNumberFormat.Premium(v);

        /// <summary>
        /// With the flag off, totals use two decimals in invariant culture, so 1234.5 shows as
        /// 1,234.50.
        /// </summary>
        private string Amount(decimal v) => _whole
            ? OptionNumberFormat.Whole(v)
            : v.ToString("N2", CultureInfo.InvariantCulture);

        public string NameText { get; }

        public OptionWorkspaceLeg Leg { get; }

        public int Index { get; }

        public string SideText => Leg.Side == OrderSide.Buy ? "خرید" : "فروش";

        public string TypeText => Leg.Type == Library.Models.OptionType.Call ? "CALL" : "PUT";

        public string StrikeText => OptionNumberFormat.Strike(Leg.Strike);

        /// <summary>
        /// Day without a leading zero, invariant month abbreviation and two-digit year, upper-cased
        /// so the month reads in capitals.
        /// </summary>
        public string ExpiryText => Leg.Expiry.ToString("dMMMyy", CultureInfo.InvariantCulture).ToUpperInvariant();

        /// <summary>
        /// Up to four decimals with trailing zeros dropped, so 2.5000 shows as 2.5 and 3 shows as
        /// 3.
        /// </summary>
        public string QuantityText => Leg.Quantity.ToString("0.####", CultureInfo.InvariantCulture);

        public string EntryText => Leg.HasEntryPrice
            ? Price(Leg.EffectiveEntry) + (Leg.CustomEntryPrice.HasValue ? " ✏" : "")
            : "—";

        /// <summary>
        /// Checked in order: a manual price wins over a positive market premium, and only when
        /// neither applies is no price reported.
        /// </summary>
        public string EntrySourceText => Leg.CustomEntryPrice.HasValue
            ? "قیمت ورود دستی (cost-basis واقعی) — با ✏ مشخص است."
            : Leg.MarketPremium > 0m
                ? "قیمت قابل اجرای بازار در آخرین تازه‌سازی."
                : "قیمتی ثبت نشده — سنجه‌ها محاسبه نمی‌شوند.";

        /// <summary>
        /// Each side falls back to a dash on its own when it is zero or negative.
        /// </summary>
        public string BidAskText =>
            (Leg.Bid > 0m ? Price(Leg.Bid) : "—") + " / " + (Leg.Ask > 0m ? Price(Leg.Ask) : "—");

        public string IvText => Leg.MarkIv > 0m ? OptionNumberFormat.Percent(Leg.MarkIv) : "—";

        public string DeltaText => OptionNumberFormat.Greek(Leg.Delta);

        public string ThetaText => OptionNumberFormat.Greek(Leg.Theta);

        // مجموع هزینه ورود پا — رنگ سبز/قرمز.
        public string CostText => (Leg.SignedEntryCost >= 0 ? "" : "+") +
            Amount(Math.Abs(Leg.SignedEntryCost));

        /// <summary>
        /// A cost at or below zero takes the first color and a positive cost the second. CostText
        /// adds a plus sign only to negative costs, so -150 with decimal amounts reads +150.00 in
        /// the first color, while zero reads 0.00 with no sign.
        /// </summary>
        public string CostColor => Leg.SignedEntryCost <= 0
            ? ThemeColor.Fg("#FF2E7D32")
            : ThemeColor.Fg("#FFC62828");

        public string SideColor => Leg.Side == OrderSide.Buy
            ? ThemeColor.Fg("#FF00695C")
            : ThemeColor.Fg("#FFC62828");

        // هزینه Spread: |قیمت ورود − قیمت میانه| × تعداد؛ فقط برای قیمت بازار
        // (بدون ورود دستی)، در غیر این صورت "—".
        public string SpreadCostText
        {
            get
            {
                // A manual entry, a missing entry price, or a mid premium that is not positive
                // gives a dash.
                if (Leg.CustomEntryPrice.HasValue || !Leg.HasEntryPrice || Leg.MidPremium <= 0m)
                {
                    return "—";
                }

                // Entry 12.5, mid 12.0 and quantity 3 give |0.5| × 3 = 1.5, shown as 1.50 unless
                // whole amounts are on.
                var cost = Math.Abs(Leg.EffectiveEntry - Leg.MidPremium) * Leg.Quantity;
                return Amount(cost);
            }
        }

        public bool IsExcluded => Leg.Excluded;

        // پا از محاسبه خارج است: نشان در جدول + ردیف کمرنگ + متن راهنما.
        public string ExcludedBadge => Leg.Excluded ? "خارج‌شده" : "";

        public double RowOpacity => Leg.Excluded ? 0.45 : 1.0;

        public string RowTooltip => Leg.Excluded
            ? "این پا از محاسبه خارج است — کلیک: ویرایش (برگشت به محاسبه از همین‌جا)."
            : "کلیک: ویرایش پا (حجم، قیمت ورود، فلپ، تعویض نوع/سررسید، خارج‌کردن، حذف).";
    }
}
