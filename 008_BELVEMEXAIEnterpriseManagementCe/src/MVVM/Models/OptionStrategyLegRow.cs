/*
 * Wraps one OptionStrategyLeg as display strings and colour values for a leg row. Every property
 * is recomputed from Leg on each read, so none of them is cached. Numbers are formatted with the
 * invariant culture or the OptionNumberFormat helpers, and empty market fields show a dash instead
 * of a number.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// نمایشِ یک پای استراتژی با کمیت‌های تصمیم: پریمیوم، بید/اسک، IV علامت‌گذاریِ صرافی،
/// Δ/Θ، هزینهٔ پا و نقدشوندگی.
/// </summary>
public sealed class OptionStrategyLegRow(OptionStrategyLeg leg)
{
 public OptionStrategyLeg Leg { get; } = leg;

 public string SideText => Leg.SideText;
 public string TypeText => Leg.TypeText;
 public string StrikeText => OptionNumberFormat.Strike(Leg.Strike);
 public string ExpiryText => Leg.Expiry.ToString("dMMMyy", CultureInfo.InvariantCulture).ToUpperInvariant();
 /// <summary>
 /// The "0.####" format keeps up to four decimals and drops trailing zeros, so 1.50 shows as "1.5"
 /// and 2 shows as "2".
 /// </summary>
 public string QuantityText => Leg.Quantity.ToString("0.####", CultureInfo.InvariantCulture);

 public string PremiumText => Leg.Premium > 0m ? OptionNumberFormat.Premium(Leg.Premium) : "—";
 /// <summary>
 /// Bid and ask are checked separately, so a missing bid shows "— / ask" while the ask still
 /// appears.
 /// </summary>
 public string BidAskText => $"{(Leg.Bid > 0m ? OptionNumberFormat.Premium(Leg.Bid) : "—")} / {(Leg.Ask > 0m ? OptionNumberFormat.Premium(Leg.Ask) : "—")}";

 public string IvText => Leg.MarkIv > 0m ? OptionNumberFormat.Percent(Leg.MarkIv) : "—";
 public string DeltaText => OptionNumberFormat.Greek(Leg.Delta);
 public string ThetaText => OptionNumberFormat.Greek(Leg.Theta);
 /// <summary>
 /// A positive SignedCost shows with no sign, and a negative one shows its absolute value with a
 /// "+" prefix. For example, -12.5 becomes "+12.50" and 12.5 becomes "12.50".
 /// </summary>
 public string CostText => (Leg.SignedCost >= 0 ? "" : "+") + Math.Abs(Leg.SignedCost).ToString("N2", CultureInfo.InvariantCulture);

 /// <summary>
 /// A zero or negative SignedCost, which CostText shows with a plus sign, is coloured green, and a
 /// positive cost is red.
 /// </summary>
 public string CostColor => Leg.SignedCost <= 0 ? ThemeColor.Fg("#FF2E7D32") : ThemeColor.Fg("#FFC62828");
 /// <summary>
 /// Every side other than Buy gets the red colour.
 /// </summary>
 public string SideColor => Leg.Side != OrderSide.Buy ? ThemeColor.Fg("#FFC62828") : ThemeColor.Fg("#FF00695C");

 /// <summary>هزینهٔ عبور از اسپرد در خرید/فروشِ یک‌طرفه.</summary>
 public string SpreadCostText => Leg.SpreadCostUsd > 0m ? Leg.SpreadCostUsd.ToString("N2", CultureInfo.InvariantCulture) : "—";

 /// <summary>راهنمای نقدشوندگی: OI و حجم بازار و هزینهٔ عبور از اسپرد.</summary>
 public string LiquidityTooltip
 {
     get
     {
         List<string> parts = [];
         // OI, 24h volume and spread percent are added only when they are positive. The
         // spread-crossing cost is always added, even when it is zero, so the tooltip is never
         // empty.
         if (Leg.OpenInterest > 0m) parts.Add($"OI: {Leg.OpenInterest:N0}");
         if (Leg.Volume24h > 0m) parts.Add($"حجم ۲۴س: {Leg.Volume24h:N0}");
         if (Leg.SpreadPercent > 0m) parts.Add($"اسپرد: {Leg.SpreadPercent:N1}%");
         parts.Add($"هزینهٔ عبور از اسپرد: {Leg.SpreadCostUsd:N2}$");
         return string.Join(" · ", parts);
     }
 }
}
