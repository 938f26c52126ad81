/*
 * Works out which strategy definition the active legs of a workspace form, and labels it with the
 * underlying, the strategy's Persian name and its sorted distinct strikes. DescribeStrategy tries
 * the preferred definition through Matches first, then falls back to FindDefinition.
 * FindDefinition also checks its catalog candidates through Matches. Matches reduces legs to
 * strike and expiry slots plus quantity ratios, so absolute strikes, dates and sizes never affect
 * a match.
 */
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace App.OptionPayoff;
internal static class StrategyMatcher
{
    public static string DescribeStrategy(OptionStrategyWorkspace workspace, OptionStrategyDefinition? preferredDefinition)
    {
        ArgumentNullException.ThrowIfNull(workspace);

        IReadOnlyList<OptionWorkspaceLeg> legs = workspace.ActiveLegs;
        // With no active legs, null is returned through the null-forgiving operator, so callers
        // must check the result.
        if (legs.Count == 0)
            return null!;

        OptionStrategyDefinition? definition = preferredDefinition is not null && Matches(preferredDefinition, workspace)
            ? preferredDefinition
            : FindDefinition(workspace);

        if (definition is null)
            return null!;

        // The Persian name from the kind's help entry wins; the definition's own Persian name is
        // the fallback.
        string strategyName = HelpBuilder.GetKind(definition.Kind)?.Persian ?? definition.PersianName;
        IEnumerable<string> strikes = legs
            .Select(leg => leg.Strike)
            .Distinct()
            .OrderBy(value => value)
            .Select(OptionSymbol.FormatStrike);

        return $"{workspace.Underlying} - {strategyName}: {string.Join("، ", strikes)}";
    }

    public static OptionStrategyDefinition? FindDefinition(OptionStrategyWorkspace workspace)
    {
        // The standard recognizer runs only without a stock leg; otherwise, or when it finds
        // nothing, LabExtras is searched in order.
        if (workspace.Stock is null)
        {
            var shapes = workspace.ActiveLegs.Select(leg => leg.Shape);
            OptionStrategyDefinition? standard = OptionStrategyRecognizer.RecognizeDefinition(shapes);
            if (standard is not null)
                return standard;
        }

        return OptionStrategyCatalog.LabExtras.FirstOrDefault(candidate => Matches(candidate, workspace));
    }

    public static bool Matches(OptionStrategyDefinition candidate, OptionStrategyWorkspace workspace)
    {
        List<OptionLegShape> shapes = workspace.ActiveLegs.Select(leg => leg.Shape).ToList();
        if (shapes.Count != candidate.LegCount ||
            shapes.Any(leg => leg.Quantity <= 0m) ||
            (candidate.Stock is null) != (workspace.Stock is null))
        {
            return false;
        }

        // Ratios are taken against the smallest quantity: quantities 2 and 4 give 1 and 2, while 2
        // and 3 give 1.5 and fail below.
        decimal unit = shapes.Min(leg => leg.Quantity);
        // A leg's slot is its strike's index here, so the lowest strike is slot 0.
        List<decimal> strikes = shapes.Select(leg => leg.Strike).Distinct().OrderBy(value => value).ToList();
        List<DateOnly> expiries = shapes.Select(leg => leg.Expiry).Distinct().OrderBy(value => value).ToList();
        List<(int Side, int Type, int StrikeSlot, int ExpirySlot, int Ratio)> actual = [];

        foreach (OptionLegShape shape in shapes)
        {
            decimal exactRatio = shape.Quantity / unit;
            decimal ratio = decimal.Round(exactRatio, MidpointRounding.AwayFromZero);
            if (Math.Abs(exactRatio - ratio) > 0.001m)
                return false;

            actual.Add(((int)shape.Side, (int)shape.Type, strikes.IndexOf(shape.Strike), expiries.IndexOf(shape.Expiry), (int)ratio));
        }

        // Integer division normalizes the template, so template ratios 2 and 4 become 1 and 2.
        int minRatio = candidate.Legs.Min(leg => leg.QuantityRatio);
        List<(int Side, int Type, int StrikeSlot, int ExpirySlot, int Ratio)> expected = candidate.Legs.Select(leg =>
            (
                (int)leg.Side,
                (int)leg.Type,
                leg.StrikeSlot,
                leg.ExpirySlot,
                leg.QuantityRatio / minRatio)).ToList();

        // Sorting both lists makes the comparison independent of leg order.
        actual.Sort();
        expected.Sort();
        if (!actual.SequenceEqual(expected))
            return false;

        OptionStrategyStockTemplate? stockTemplate = candidate.Stock;
        OptionStockLeg? stock = workspace.Stock;
        // The earlier check leaves both present or both absent here.
        if (stockTemplate is null || stock is null)
            return true;

        if (stockTemplate.Side != stock.Side)
            return false;
        // Shares per unit must equal the template's stock ratio: 200 shares at unit 2 match ratio
        // 100 when the minimum leg ratio is 1.
        return Math.Abs(stock.Shares / unit - (decimal)stockTemplate.QuantityRatio / minRatio) <= 0.001m;
    }
}
