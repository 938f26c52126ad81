// Stand-in for the vendor's licence server (session routes of Lens and IranOption), which cannot be had.
// It answers the challenge with a fresh random nonce and its own time, and NEVER grants a session:
// every session ask is refused with a non-2xx {code,message}, so no run passes the licence check.
using System.Security.Cryptography;
using System.Text.Json;

namespace BELVEMEX.StandIn;

public static class LensSessionRoutes
{
    /// <summary>How long a challenge's nonce is offered for.</summary>
    public static readonly TimeSpan ChallengeLife = TimeSpan.FromMinutes(2);

    public static void Map(WebApplication app)
    {
        foreach (var (code, refusal) in new[] { ("lens", "LENS_DISABLED"), ("iran-option", "IRO_DISABLED") })
        {
            app.MapPost($"/api/{code}/v1/session/challenge", () =>
            {
                var now = DateTimeOffset.UtcNow;
                return Results.Json(new
                {
                    nonce = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                    expiresUtc = now + ChallengeLife,
                    serverTimeUtc = now,
                });
            });

            app.MapPost($"/api/{code}/v1/session", async (HttpRequest request) =>
            {
                // A body without the ask's fields is a bad request; a well-formed ask is refused all the same.
                try
                {
                    using var ask = await JsonDocument.ParseAsync(request.Body);
                    if (ask.RootElement.ValueKind != JsonValueKind.Object
                        || !new[] { "license", "devicePublicKey", "nonce", "proof" }.All(f => ask.RootElement.TryGetProperty(f, out var v) && v.ValueKind == JsonValueKind.String))
                        return Error(400, "LENS_BAD_REQUEST", "The session ask needs license, devicePublicKey, nonce and proof.");
                }
                catch (JsonException)
                {
                    return Error(400, "LENS_BAD_REQUEST", "The session ask is not JSON.");
                }
                return Error(503, refusal, "This stand-in for the licence server never grants a session.");
            });
        }
    }

    static IResult Error(int status, string code, string message) => Results.Json(new { code, message }, statusCode: status);
}
