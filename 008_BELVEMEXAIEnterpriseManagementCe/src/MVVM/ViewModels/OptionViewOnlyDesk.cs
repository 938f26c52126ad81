namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// Shared configuration for the desk's read-only "river" mode.
///
/// What view-only removes, at the application layer:
///   - committing (local simulation or exchange), which simply has nothing to act on;
///   - the editable free balance, whose margin is meaningless with no money to hold it.
/// </summary>
public static class OptionViewOnlyDesk
{
    /// <summary>
    /// Shared settings for the client's apps: single-contract strategies — one
    /// unit is a tradable unit in the settlement currency.
    /// The client's spread apps also allow up to 25% half-spread per leg before
    /// the desk would refuse quoting.
    /// </summary>
    public static void Apply(OptionStrategyBuilderViewModel strategy, OptionScannerViewModel scanner)
    {
        strategy.IsViewOnly = true;
        // With no money to hold margin, the balance and its refresh hook are cleared so nothing
        // can show or reload one.
        strategy.FreeBalance = null;
        strategy.RefreshFreeBalanceAsync = null;

        scanner.FreeBalance = null;
        scanner.FreeBalanceStatus = null;
        scanner.RefreshFreeBalanceAsync = null;
        // Strategies are single-contract in view-only mode, so the scanner quantity is pinned to
        // one tradable unit.
        scanner.Quantity = "1";
        // An empty legging cap lets the spread limit set below do the refusing on its own.
        scanner.MaxLeggingCost = "";
        // Formatted with the invariant culture so the 25% half-spread limit always reads as "25"
        // whatever the machine's locale.
        scanner.MaxSpread = 25m
            .ToString(System.Globalization.CultureInfo.InvariantCulture);

    }
}
