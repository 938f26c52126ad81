namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// A canonical, exchange-agnostic option ticker snapshot.
///
/// All numeric fields are <c>decimal</c>; the *Missing flags track which fields were absent.
/// </summary>
public sealed record OptionTickerDto
{
    /// <summary>
    /// The symbol is required; every other field falls back to zero or false when absent.
    /// </summary>
    public required string Symbol { get; init; }

    /// <summary>
    /// Source timestamp for the snapshot, if supplied.
    /// </summary>
    public DateTime? ObservedAtUtc { get; init; }

    /// <summary>
    /// A zero here can be a real value or no data. Only IV, greeks, open interest and volume have
    /// missing flags to tell them apart.
    /// </summary>
    public decimal MarkPrice { get; init; }
    public decimal IndexPrice { get; init; }
    public decimal UnderlyingPrice { get; init; }
    public decimal MarkIv { get; init; }

    public decimal Bid1Price { get; init; }
    public decimal Bid1Size { get; init; }
    public decimal Bid1Iv { get; init; }
    public decimal Ask1Price { get; init; }
    public decimal Ask1Size { get; init; }
    public decimal Ask1Iv { get; init; }

    public decimal Delta { get; init; }
    public decimal Gamma { get; init; }
    public decimal Vega { get; init; }
    public decimal Theta { get; init; }

    public decimal OpenInterest { get; init; }
    public decimal Volume24h { get; init; }
    public decimal Change24h { get; init; }

    /// <summary>
    /// When set, MarkIv and the bid and ask IVs hold placeholder zeros rather than data.
    /// </summary>
    public bool IvMissing { get; init; }
    public bool GreeksMissing { get; init; }
    public bool OpenInterestMissing { get; init; }
    public bool VolumeMissing { get; init; }
}
