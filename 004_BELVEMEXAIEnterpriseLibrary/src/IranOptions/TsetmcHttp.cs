using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// The socket plumbing for every client that talks to the exchange, kept in
/// one place.
///
/// The exchange's host may publish addresses of both families, and one of
/// them may be unreachable from a given network. Connections therefore race
/// the host's addresses: the first is attempted at once, each further one
/// joins <see cref="Stagger"/> later, and the first to connect wins while the
/// rest are cancelled.
///
/// Name resolution uses <c>System.Net.Dns</c>, the system resolver; nothing
/// here switches DNS process-wide.
/// </summary>
public static class TsetmcHttp
{
    /// <summary>
    /// How long each further address waits behind the one before it before
    /// its connect starts.
    /// </summary>
    public static readonly TimeSpan Stagger = TimeSpan.FromMilliseconds(250);

    public static SocketsHttpHandler CreateHandler() => new()
    {
        AllowAutoRedirect = false,
        AutomaticDecompression = System.Net.DecompressionMethods.GZip
            | System.Net.DecompressionMethods.Deflate
            | System.Net.DecompressionMethods.Brotli,
        PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        ConnectCallback = (context, ct) => ConnectRacingAsync(context.DnsEndPoint.Host, context.DnsEndPoint.Port, ct)
    };

    /// <summary>
    /// A <see cref="Stream"/> for the host, racing its addresses and keeping
    /// the first to connect - the shape a <see cref="SocketsHttpHandler.ConnectCallback"/>
    /// returns, and the shape callers that manage their own sockets use.
    /// </summary>
    public static async ValueTask<Stream> ConnectRacingAsync(string host, int port, CancellationToken cancellationToken)
    {
        // A literal IP address skips DNS and races against itself alone.
        IPAddress[] addresses = IPAddress.TryParse(host, out var literal)
            ? [literal]
            : await Dns.GetHostAddressesAsync(host, cancellationToken).ConfigureAwait(false);

        // An empty resolution is reported like an unknown host, so the caller sees a socket error.
        if (addresses.Length == 0)
        {
            throw new SocketException((int)SocketError.HostNotFound);
        }

        // Every attempt is spawned, but each waits its own position times the
        // stagger before calling Socket.ConnectAsync - so on a host that can
        // reach every address the first one usually completes first, and the
        // race cancels the rest.
        using var race = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // Attempts start in resolver order; for example, the third address waits 500 ms before
        // connecting.
        var attempts = addresses
            .Select((address, i) => TryConnectAsync(address, port, Stagger * i, race.Token))
            .ToList();

        Exception? failure = null;

        while (attempts.Count > 0)
        {
            var winner = await Task.WhenAny(attempts).ConfigureAwait(false);
            // The finished task is removed so the next WhenAny only waits on attempts still
            // running.
            attempts.Remove(winner);

            try
            {
                var socket = await winner.ConfigureAwait(false);

                // Cancellation stops losers still waiting on their delay or connect; any that
                // already connected are closed by CloseLosersAsync.
                race.Cancel();
                // This is not awaited, so returning the winner never waits on losers.
                _ = CloseLosersAsync(attempts);

                // Disposing the stream closes the socket.
                return new NetworkStream(socket, ownsSocket: true);
            }
            catch (Exception ex) when (ex is SocketException or OperationCanceledException)
            {
                // Only the most recent failure is kept and rethrown if every address fails.
                failure = ex;
            }
        }

        // If the caller cancelled, they see cancellation rather than whichever socket error came
        // last.
        cancellationToken.ThrowIfCancellationRequested();

        throw failure ?? new SocketException((int)SocketError.HostUnreachable);
    }

    private static async Task<Socket> TryConnectAsync(IPAddress address, int port, TimeSpan delay, CancellationToken ct)
    {
        // The first address gets a zero delay and connects at once.
        if (delay > TimeSpan.Zero)
        {
            await Task.Delay(delay, ct).ConfigureAwait(false);
        }

        var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
        {
            // Matches what HttpClient's managed connection sets, so racing
            // cannot change the latency of the call that wins.
            NoDelay = true
        };

        try
        {
            await socket.ConnectAsync(new IPEndPoint(address, port), ct).ConfigureAwait(false);

            return socket;
        }
        catch
        {
            // A socket that failed or was cancelled mid-connect is disposed here, since no caller
            // will receive it.
            socket.Dispose();

            throw;
        }
    }

    /// <summary>
    /// Disposes the attempts the race cancelled. Cancelling does not undo an
    /// attempt whose connect had already completed, so without this its
    /// socket would leak.
    /// </summary>
    private static async Task CloseLosersAsync(IEnumerable<Task<Socket>> losers)
    {
        foreach (var loser in losers)
        {
            try
            {
                (await loser.ConfigureAwait(false)).Dispose();
            }
            catch
            {
                // The losers were cancelled on the winner's behalf; whatever
                // they failed with is of no interest.
            }
        }
    }
}
