using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// All the operator-transparency wiring the Option Analysis view model needs, in one injectable
/// place. Defaults are inert, so the sandboxed gallery and any other host need none of it; the
/// management center binds it once at the desk's root.
/// </summary>
public static class OptionDeskHooks
{
    /// <summary>Which book an instrument rides.</summary>
    public static Func<object, string> EnvironmentLabel { get; set; } = _ => "";

    /// <summary>Whether a market entry is the uncleared Binance feed — never quoted as executable.</summary>
    public static Func<object, bool> IsBinanceSource { get; set; } = _ => false;

    /// <summary>Applies an accepted bid/ask to one market entry (the market store owns that write).</summary>
    public static Action<object, object, IEnumerable<object>> AcceptPrices { get; set; } = (_, _, _) => { };

    /// <summary>Observes an entry's market property.</summary>
    public static Func<object, EventHandler, bool> ObserveAcceptedMarket { get; set; } = (_, _) => false;

    /// <summary>Registers brought-in instruments with the market store so the monitor quotes them.</summary>
    public static Action<IReadOnlyList<OptionInstrumentDto>> RegisterOptions { get; set; } = _ => { };

    /// <summary>
    /// Checks a plan's venue margin buffers against the fetched buffer sheet. Returns a cautious
    /// line or <see langword="null"/> when nothing needs saying.
    /// </summary>
    public static Func<OptionStrategyPlan, decimal, Func<decimal?>, Func<CancellationToken, Task>,
        decimal?, CancellationToken, Task<string?>> VenueMarginShortfall { get; set; } =
        (_, _, _, _, _, _) => Task.FromResult<string?>(null);
}
