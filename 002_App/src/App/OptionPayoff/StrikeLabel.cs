using Localization;

namespace App.OptionPayoff;

/// <summary>
/// One strike's label: the contracts it covers, the strike as printed, and whether the row is at
/// the money.
/// </summary>
internal sealed record class StrikeLabel(IReadOnlyList<OptionContract> Contracts, string Strike, bool IsAtm) {
    public const string PremiumLabel = "پرمیوم";
    public const string AtmLabel = "ATM";

    /// <summary>
    /// The whole label as one string.
    /// </summary>
    public string Text {
        get {
            // Pieces within a group are concatenated as they are, so the group's own " - " entries
            // separate its items. Groups are joined by the table entry.
            return string.Join(StringTable.StringEntry297(), from part in Parts select string.Concat(part));
        }
    }

    /// <summary>
    /// The pieces the label is drawn from, in the order they read: the contracts' names, the
    /// strike, the contracts' premiums, and the at-the-money mark.
    /// </summary>
    public IReadOnlyList<IReadOnlyList<string>> Parts {
        get {
            var groups = new List<IReadOnlyList<string>>();
            if (Contracts.Count > 0) {
                groups.Add(Interleave(from o in Contracts select o.Name));
            }
            // The strike group is always added, so Parts is never empty.
            groups.Add([Strike]);
            if (Contracts.Count > 0) {
                groups.Add([PremiumLabel, .. Interleave(Contracts.Select(o => o.Premium))]);
            }
            if (IsAtm) {
                groups.Add([AtmLabel]);
            }
            return groups;
        }
    }

    private static List<string> Interleave(IEnumerable<string> items) {
        var list = new List<string>();
        foreach (var item in items) {
            // The separator goes only between items: none, one item → [A], two → [A, " - ", B].
            if (list.Count > 0) {
                list.Add(" - ");
            }
            list.Add(item);
        }
        return list;
    }
}
