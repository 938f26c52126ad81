/*
 * Turns one radar candidate and its scan row into display strings for a list row. Every property
 * is computed on each read from the two held objects, so the texts follow their current state.
 * Amounts go through the formatter supplied at construction, and the fixed text pieces come from
 * the localization string table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.OptionPayoff;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using Localization;

namespace App.Core;

internal sealed class CandidateRowView
{
    /// <summary>
    /// Formats amounts for Net and CashSecuredNote; it is used as given, with no null check.
    /// </summary>
    private Func<decimal, string> formatAmount;

    public CandidateRowView(RadarCandidate candidate, OptionScanRow row, Func<decimal, string> amountFormatter)
    {
        formatAmount = amountFormatter;
        Candidate = candidate;
        Row = row;
    }

    public RadarCandidate Candidate { get; }

    public OptionScanRow Row { get; }

    public string Rank => Row.RankText;

    /// <summary>
    /// When cash collateral is present, a fixed table label replaces the strategy name.
    /// </summary>
    public string Name => Candidate.CashCollateral.HasValue ? StringTable.dk() : Row.StrategyName;

    /// <summary>
    /// Both branches show the absolute NetDebit, so only the prefix tells credit from debit; for
    /// example, a NetDebit of -1200 on a credit shows the credit prefix followed by the formatted
    /// 1200.
    /// </summary>
    public string Net => Candidate.Scan.Metrics.IsCredit
        ? StringTable.dl() + formatAmount(Math.Abs(Candidate.Scan.Metrics.NetDebit))
        : StringTable.dL() + formatAmount(Math.Abs(Candidate.Scan.Metrics.NetDebit));

    public string Reason => Candidate.Pick.IsFirstChoice
        ? StringTable.dm() + Candidate.Pick.Note
        : StringTable.dM() + Candidate.Pick.Note;

    /// <summary>
    /// Reads only the first expiry, so the plan must hold at least one.
    /// </summary>
    public string Expiry => TsetmcJalali.Format(Candidate.Scan.Plan.Expiries[0]) + StringTable.StringEntry297() + Row.DteText;

    /// <summary>
    /// Falls back to a fixed table text when there is no max profit.
    /// </summary>
    public string MaxProfit => Candidate.Scan.Metrics.MaxProfit.HasValue ? Row.MaxProfitText : StringTable.StringEntry187();

    public string Liquidity => Candidate.LiquidityScore.ToString(StringTable.dN(), CultureInfo.InvariantCulture);

    /// <summary>
    /// Reuses Expiry and MaxProfit, so it inherits their fallbacks.
    /// </summary>
    public string Details => StringTable.dn() + Expiry + StringTable.dO() + MaxProfit + StringTable.@do() + Row.BreakEvenText;

    public string Legs
    {
        get
        {
            var label = StringTable.dP();
            var legs = Candidate.Scan.Plan.Legs.Select(static leg => leg.SideText + StringTable.StringEntry034() + leg.TypeText + StringTable.StringEntry034() + OptionSymbol.FormatStrike(leg.Strike));
            var stock = Candidate.Scan.Plan.Stock;
            IEnumerable<string> stockLeg = stock is null
                ? Array.Empty<string>()
                : new[] { (stock.Side == OrderSide.Buy ? StringTable.dQ() : StringTable.dp()) + StringTable.dq() + stock.Shares.ToString(StringTable.StringEntry328(), CultureInfo.InvariantCulture) };
            // The label acts as the separator, and any stock leg comes after all option legs.
            return string.Join(label, legs.Concat(stockLeg));
        }
    }

    public string StockNote
    {
        get
        {
            var stock = Candidate.Scan.Plan.Stock;
            // Returns empty when there is no stock leg, matching HasStock being false.
            return stock is null ? string.Empty : $"{StringTable.dR()}{OptionLegTexts.DescribeStockLeg(stock, string.Empty)}{StringTable.StringEntry301()}{stock.PriceBasis}{StringTable.dr()}{StringTable.dS()}{StringTable.ds()}" + StringTable.dT();
        }
    }

    public bool HasStock => Candidate.Scan.Plan.Stock is not null;

    /// <summary>
    /// A missing MaxLoss prints as a formatted zero.
    /// </summary>
    public string CashSecuredNote => Candidate.CashCollateral is decimal collateral
        ? $"{StringTable.dt()}{formatAmount(collateral)}{StringTable.ds()}" + StringTable.dU() + $"{formatAmount(Candidate.Scan.Metrics.MaxLoss ?? 0m)}{StringTable.ds()}" + StringTable.du()
        : string.Empty;
}
