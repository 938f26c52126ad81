using System.Net.WebSockets;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Lens.Activation;

namespace BELVEMEX.AI.Lens.Connection;

/// <summary>
/// Resolves the Server's public market-data stream for the LMG feed:
/// Bybit mainnet, spot and linear markets only.
/// </summary>
internal sealed class LensLmgFeedEndpointResolver : ILiquidityMssGapFeedEndpointResolver
{
    private readonly Uri _server;

    public LensLmgFeedEndpointResolver(Uri server)
    {
        _server = server;
    }

    public LiquidityMssGapFeedResolution Resolve(LiquidityMssGapFeedContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Exchange is compared case-insensitively; any exchange but BYBIT is refused with a reason
        // naming it.
        if (!string.Equals(context.Exchange, "BYBIT", StringComparison.OrdinalIgnoreCase))
            return LiquidityMssGapFeedResolution.Unavailable(
                "ICT Lens live LMG data comes from Bybit only, not " + context.Exchange + ".");

        // An empty or null environment counts as mainnet; any other named environment is refused.
        if (!string.IsNullOrEmpty(context.Environment)
            && !string.Equals(context.Environment, "Mainnet", StringComparison.OrdinalIgnoreCase))
            return LiquidityMssGapFeedResolution.Unavailable(
                "ICT Lens streams Bybit mainnet only, not " + context.Environment + ".");

        // Market type is matched case-sensitively, so "spot" in lower case falls to the default
        // and is refused.
        switch (context.MarketType)
        {
            case "Spot":
                return LiquidityMssGapFeedResolution.Available(Stream("spot"));

            case "Linear":
                return LiquidityMssGapFeedResolution.Available(Stream("linear"));

            default:
                return LiquidityMssGapFeedResolution.Unavailable(
                    "ICT Lens streams spot and linear markets only, not " + context.MarketType + ".");
        }
    }

    /// <summary>The Server's public market-data route for the category, on the
    /// WebSocket scheme that matches the Server's scheme.</summary>
    private Uri Stream(string category) => new UriBuilder(_server)
    {
        Scheme = _server.Scheme == Uri.UriSchemeHttps ? "wss" : "ws",
        Path = "/ws/lens/public/" + category
    }.Uri;

    /// <summary>Prepares each socket before it dials: the Server's certificate is
    /// checked by <see cref="LensTls.Validate"/>, and the session token, when one
    /// exists, is sent in the session header. The token is read at dial time.</summary>
    public static Action<ClientWebSocket, Uri> Prepare(LensSessionClient session) =>
        (socket, _) =>
        {
            // Set on every socket so each connection is validated by LensTls, not the platform
            // default alone.
            socket.Options.RemoteCertificateValidationCallback = LensTls.Validate;
            // The token is read when each socket dials, so a session renewed after the feed was
            // built is still sent; without a token the header is omitted.
            if (session.Token is { } token)
                socket.Options.SetRequestHeader("X-BELVEMEX-Lens-Session", token);
        };

    public static LiquidityMssGapPublicFeed CreateFeed(Uri server, LensSessionClient session) =>
        new(new LensLmgFeedEndpointResolver(server), Prepare(session));
}
