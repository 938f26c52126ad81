namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Walks its routes in order and sticks with whichever answered.
///
/// Sticking keeps one outage to one failure per fetch rather than one per route:
/// a route that answered last time is tried first, and the rest are tried only
/// when it stops answering.
/// </summary>
/// <remarks>
/// Success is <see cref="TsetmcFetchResult.IsSuccess"/>: an answer was received.
/// When every route fails, the first route's failure is returned, labelled with
/// this route's name.
/// </remarks>
public sealed class TsetmcFailoverFetchRoute : ITsetmcFetchRoute
{
    /// <summary>
    /// How long after a later route took over the first route is tried first again.
    /// </summary>
    public static readonly TimeSpan RetryFirstAfter = TimeSpan.FromMinutes(10);

    private readonly IReadOnlyList<ITsetmcFetchRoute> _routes;
    private readonly TimeProvider _time;

    private readonly object _gate = new();

    /// <summary>
    /// The index of the route tried first; it changes only under _gate.
    /// </summary>
    private int _preferred;

    /// <summary>
    /// MaxValue means the first route is already the one preferred and nothing is waiting to be
    /// retried.
    /// </summary>
    private DateTime _retryFirstAt = DateTime.MaxValue;

    public TsetmcFailoverFetchRoute(IReadOnlyList<ITsetmcFetchRoute> routes, TimeProvider time)
    {
        // An empty route list is refused, so firstFailure is always set if every route fails.
        if (routes is null || routes.Count == 0)
            throw new ArgumentException("At least one route is needed.", nameof(routes));

        _routes = routes;
        _time = time ?? throw new ArgumentNullException(nameof(time));
        Name = string.Join(",", routes.Select(r => r.Name));
    }

    public string Name { get; }

    /// <summary>The route currently tried first.</summary>
    public string Preferred
    {
        get
        {
            lock (_gate) { return _routes[_preferred].Name; }
        }
    }

    public async Task<TsetmcFetchResult> FetchAsync(
        MarketWatchScope scope, CancellationToken cancellationToken)
    {
        int first;
        // The preferred route is read under the lock, but the fetches run outside it, so
        // concurrent calls can each end up setting the preference.
        lock (_gate)
        {
            // Once the retry interval has passed, the first route leads again.
            if (_preferred != 0 && _time.GetUtcNow().UtcDateTime >= _retryFirstAt)
                _preferred = 0;

            first = _preferred;
        }

        // The preferred route comes first, then the rest in their given order. With three routes
        // and route 2 preferred, the order is 2, 0, 1.
        var order = Enumerable.Concat(new[] { first }, Enumerable.Range(0, _routes.Count).Where(i => i != first));

        TsetmcFetchResult? firstFailure = null;
        foreach (var i in order)
        {
            // A cancellation from the caller is thrown out of the loop, and the routes after it
            // are not tried.
            var result = await _routes[i].FetchAsync(scope, cancellationToken).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                lock (_gate)
                {
                    // A later route that takes over starts the ten-minute countdown; a success by
                    // route 0 clears it.
                    if (i == 0)
                        _retryFirstAt = DateTime.MaxValue;
                    else if (i != _preferred)
                        _retryFirstAt = _time.GetUtcNow().UtcDateTime + RetryFirstAfter;
                    _preferred = i;
                }
                return result;
            }

            // The first route to refuse is the one to report: the later routes were
            // tried only because it did.
            firstFailure ??= result;
        }

        // The result keeps the failing route's failure and status but carries this route's
        // combined name.
        return firstFailure! with { Route = Name };
    }
}
