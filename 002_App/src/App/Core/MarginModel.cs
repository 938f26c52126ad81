using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace App.Core;

/// <summary>
/// The exchange margin of a workspace's short legs under the desk's margin rules. Workspace prices
/// are in the analysis unit; the margin is worked in rials on the regulatory base price (yesterday's
/// price of the underlying) when known, else on the workspace's underlying price.
/// </summary>
internal sealed class MarginModel
{
    private readonly Func<decimal> _factor;
    private readonly Func<decimal> _contractSize;
    private readonly Func<decimal?> _basePrice;
    private readonly Action<TsetmcMarginRules> _save;

    public MarginModel(Func<decimal> factor, Func<decimal> contractSize, Func<decimal?> basePrice,
        TsetmcMarginRules rules, Action<TsetmcMarginRules> save)
    {
        _factor = factor;
        _contractSize = contractSize;
        _basePrice = basePrice;
        _save = save;
        Rules = rules;
    }

    public TsetmcMarginRules Rules { get; private set; }

    public event Action? Changed;

    /// <summary>Invalid or unchanged rules are ignored; new rules are saved and announced.</summary>
    public void Update(TsetmcMarginRules rules)
    {
        if (!rules.IsValid || rules == Rules) return;
        Rules = rules;
        _save(rules);
        Changed?.Invoke();
    }

    /// <summary>The structure margin, or null with the reason the legs could not be priced.</summary>
    public MarginResult Compute(OptionStrategyWorkspace workspace)
    {
        decimal factor = _factor(), size = _contractSize();
        PriceLevel basis = _basePrice() is { } yesterday
            ? new PriceLevel(yesterday, true)
            : new PriceLevel(factor > 0m ? workspace.UnderlyingPrice / factor : 0m, false);
        try
        {
            if (factor <= 0m || size <= 0m) throw new ArgumentOutOfRangeException(nameof(size), size, "The contract size must be positive.");
            var legs = workspace.ActiveLegs.Select(l => new TsetmcMarginLeg(l.Symbol, l.Type == OptionType.Call, l.Side == OrderSide.Sell,
                l.Strike / factor, l.Expiry, l.EffectiveEntry / factor, l.Quantity / size)).ToList();
            decimal covering = workspace.Stock is { Side: OrderSide.Buy } stock ? stock.Shares / size : 0m;
            var rial = TsetmcMargin.Structure(legs, basis.Rial, size, covering, Rules);
            return new MarginResult(new MarginFigures(rial, Rules, basis, size, factor), null);
        }
        catch (ArgumentException ex)
        {
            return new MarginResult(null, ex.Message);
        }
    }
}

/// <summary>A margin, or the reason there is none.</summary>
internal sealed record MarginResult(MarginFigures? Margin, string? Why);

/// <summary>The margin in rials, the rules and base price it used, and the factor into the display unit.</summary>
internal sealed record MarginFigures(TsetmcStructureMargin Rial, TsetmcMarginRules Rules, PriceLevel Basis, decimal ContractSize, decimal Factor);

/// <summary>Numbers and margin rules as the margin card writes them, with Persian digits.</summary>
internal static class RuleFormatter
{
    public static string Localize(string text) =>
        string.Concat(text.Select(c => c is >= '0' and <= '9' ? (char)('۰' + (c - '0')) : c));

    /// <summary>The rule's name (the app's texts are not in this repository).</summary>
    public static string Localize(TsetmcMarginRule rule) => rule.ToString();

    /// <summary>A ratio as a percentage: 0.7 gives ۷۰٪.</summary>
    public static string Percent(decimal ratio) =>
        Localize((ratio * 100m).ToString("0.##", CultureInfo.InvariantCulture)) + "٪";

    /// <summary>The share of a naked margin a rule charges where it is fixed: all when naked, none when covered, a debit spread or a long butterfly.</summary>
    public static string Percent(TsetmcMarginRule rule) => rule switch
    {
        TsetmcMarginRule.Naked => Percent(1m),
        TsetmcMarginRule.CoveredCall or TsetmcMarginRule.DebitSpread or TsetmcMarginRule.LongButterfly => Percent(0m),
        _ => string.Empty,
    };
}
