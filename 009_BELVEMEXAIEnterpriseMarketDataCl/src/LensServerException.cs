using System.Net;

namespace BELVEMEX.AI.Enterprise.MarketData.Client;

/// <summary>A refusal or failure on the way to the server; Status is 0 when no answer came.</summary>
public sealed class LensServerException(HttpStatusCode status, string code, string message) : Exception(message)
{
    public HttpStatusCode Status { get; } = status;

    public string Code { get; } = code;
}

/// <summary>The session token every market call carries; a token the server refused is invalidated.</summary>
public interface ILensSessionTokens
{
    ValueTask<string> CurrentAsync(CancellationToken cancellationToken);

    void Invalidate(string token);
}
