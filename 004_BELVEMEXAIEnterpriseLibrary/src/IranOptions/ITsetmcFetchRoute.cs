using System.Threading;
using System.Threading.Tasks;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// The transport seam <see cref="TsetmcMarketData"/> fetches a marketwatch snapshot through.
/// </summary>
public interface ITsetmcFetchRoute
{
    /// <summary>
    /// Identifies the route, distinguishing one transport from another.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Failures are reported through TsetmcFetchResult, typed by TsetmcFetchFailure, rather than
    /// through the return type alone.
    /// </summary>
    Task<TsetmcFetchResult> FetchAsync(
        MarketWatchScope scope,
        CancellationToken cancellationToken);
}
