using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BELVEMEX.AI.Enterprise.Library.Interfaces;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Read-side contract for this module's locally-computed TSETMC IV rank/z-score.
/// Route-backed like <see cref="TsetmcMarketData"/> / <see cref="IOptionMarketDataService"/>
/// — every read still goes through an injected <see cref="ITsetmcFetchRoute"/>, so nothing here
/// reaches any other market-data module or the network directly.
/// </summary>
public interface ITsetmcOptionMarketData : IOptionMarketDataService
{
    /// <summary>
    /// Base-symbol underlyings (<c>hab</c>, <c>cmd</c>, …) the desk should populate its
    /// underlying selector with; never contract IDs.
    /// </summary>
    Task<IReadOnlyList<TsetmcUnderlyingInfo>> GetUnderlyingsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Describes the most recent answer received; no async call, so it reflects whichever read
    /// completed last.
    /// </summary>
    TsetmcAnswerInfo LastAnswer { get; }

    /// <summary>
    /// Latest available IV-rank/z-score reading for <paramref name="underlying"/>, derived from
    /// this module's locally-recorded history of its own scans (see <see cref="TsetmcIvRankInfo"/>
    /// for why none of this comes from any other module or any external IV dataset).
    /// </summary>
    Task<TsetmcIvRankInfo> GetIvRankAsync(string underlying, CancellationToken cancellationToken = default);
}
