namespace BELVEMEX.AI.Enterprise.MarketData.Client;

/// <summary>§7.3.1: what the server hands a just-activated license to start its first mint.</summary>
public sealed record LensChallengeAnswer(string Nonce, DateTimeOffset ExpiresUtc, DateTimeOffset ServerTimeUtc);

/// <summary>
/// ClientNonce is optional and is left null when the caller supplies none.
/// </summary>
public sealed record LensSessionAsk(
    string License, string DevicePublicKey, string Nonce, string Proof, string? ClientNonce = null);

/// <summary>The server's answer to a session ask: the bearer token, the signed grant and the grant's times.</summary>
public sealed record LensSessionAnswer(string Token, string Grant, DateTimeOffset ServerTimeUtc, DateTimeOffset ExpiresUtc);
