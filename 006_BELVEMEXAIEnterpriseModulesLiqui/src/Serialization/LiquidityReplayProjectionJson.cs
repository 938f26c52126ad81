/*
 * Converts liquidity replay projections and replay sessions to and from JSON in a canonical form.
 * Every path sends records through Canonicalize, which sorts nested collections with ordinal
 * comparison, so the same content yields the same order whatever the input order was. The public
 * string methods also run the validator on the canonical record, while the internal UTF-8 span
 * readers only canonicalize. All paths share one options instance and the serializer context built
 * from it.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Validation;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization;

public static class LiquidityReplayProjectionJson
{
    public static string Serialize(LiquidityReplayProjectionV1 projection)
    {
        ArgumentNullException.ThrowIfNull(projection);
        // Canonicalizing first means validation and output both use the sorted form, so two
        // projections holding the same items in different orders serialize to identical strings.
        var canonicalProjection = Canonicalize(projection);
        LiquidityReplayProjectionValidator.ValidateAndThrow(canonicalProjection);

        return JsonSerializer.Serialize(canonicalProjection, Context.LiquidityReplayProjectionV1);
    }

    public static string Serialize(LiquidityReplayProjectionSessionV1 session)
    {
        ArgumentNullException.ThrowIfNull(session);
        var canonicalSession = Canonicalize(session);
        LiquidityReplayProjectionValidator.ValidateAndThrow(canonicalSession);

        return JsonSerializer.Serialize(canonicalSession, Context.LiquidityReplayProjectionSessionV1);
    }

    public static LiquidityReplayProjectionV1 DeserializeProjection(string json)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);
        // A JSON literal null deserializes to null, which is turned into a JsonException so
        // callers never receive a null projection.
        var projection = Canonicalize(
            JsonSerializer.Deserialize(json, Context.LiquidityReplayProjectionV1)
                ?? throw new JsonException("Projection JSON produced null."));
        LiquidityReplayProjectionValidator.ValidateAndThrow(projection);
        return projection;
    }

    public static LiquidityReplayProjectionSessionV1 DeserializeSession(string json)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);
        var session = Canonicalize(
            JsonSerializer.Deserialize(json, Context.LiquidityReplayProjectionSessionV1)
                ?? throw new JsonException("Replay session JSON produced null."));
        LiquidityReplayProjectionValidator.ValidateAndThrow(session);
        return session;
    }

    /// <summary>
    /// Frames are canonicalized and then ordered by AsOfUtc and then by ReplayId, matching the
    /// session Canonicalize. This path does not run the validator. Null elements are kept in the
    /// array, and their null keys sort ahead of the other frames.
    /// </summary>
    internal static LiquidityReplayProjectionV1[] DeserializeProjectionArray(ReadOnlySpan<byte> utf8Json)
        => (JsonSerializer.Deserialize(utf8Json, Context.LiquidityReplayProjectionV1Array)
                ?? throw new JsonException("Replay frame array produced null."))
            .Select(static frame => frame is null ? null : Canonicalize(frame))
            .OrderBy(static frame => frame?.AsOfUtc)
            .ThenBy(static frame => frame?.ReplayId, StringComparer.Ordinal)
            .ToArray()!;

    internal static LiquidityReplayProjectionV1 DeserializeProjection(ReadOnlySpan<byte> utf8Json)
        => Canonicalize(
            JsonSerializer.Deserialize(utf8Json, Context.LiquidityReplayProjectionV1)
                ?? throw new JsonException("Projection JSON produced null."));

    internal static LiquidityReplayProjectionSessionV1 DeserializeSession(ReadOnlySpan<byte> utf8Json)
        => Canonicalize(
            JsonSerializer.Deserialize(utf8Json, Context.LiquidityReplayProjectionSessionV1)
                ?? throw new JsonException("Replay session JSON produced null."));

    /// <summary>
    /// The with expression returns a new record and leaves the input untouched. Null collections
    /// stay null rather than becoming empty. Versions compare as ordinal strings, so (A,"10") sorts
    /// before (A,"9"). Each level has its MissingDecisions sorted before the levels are ordered by
    /// LevelId, and the timeline is ordered by Sequence and then EventId.
    /// </summary>
    internal static LiquidityReplayProjectionV1 Canonicalize(LiquidityReplayProjectionV1 projection)
        => projection with
        {
            PolicyVersions = projection.PolicyVersions is null
                ? null
                : projection.PolicyVersions
                    .OrderBy(static item => item?.PolicyId, StringComparer.Ordinal)
                    .ThenBy(static item => item?.Version, StringComparer.Ordinal)
                    .ToArray(),
            MissingPolicyIds = projection.MissingPolicyIds is null ? null : CanonicalStrings(projection.MissingPolicyIds),
            Levels = projection.Levels is null
                ? null
                : projection.Levels
                    .Select(static level => level is null
                        ? null
                        : level with
                        {
                            MissingDecisions = level.MissingDecisions is null ? null : CanonicalStrings(level.MissingDecisions)
                        })
                    .OrderBy(static level => level?.LevelId, StringComparer.Ordinal)
                    .ToArray(),
            Timeline = projection.Timeline is null
                ? null
                : projection.Timeline
                    .OrderBy(static item => item?.Sequence)
                    .ThenBy(static item => item?.EventId, StringComparer.Ordinal)
                    .ToArray()
        };

    /// <summary>
    /// Each frame is canonicalized on its own, then frames are ordered by time with ReplayId
    /// breaking ties. For example, two frames at the same AsOfUtc with ids "b" and "a" come out as
    /// "a", "b".
    /// </summary>
    internal static LiquidityReplayProjectionSessionV1 Canonicalize(LiquidityReplayProjectionSessionV1 session)
        => session with
        {
            Frames = session.Frames is null
                ? null
                : session.Frames
                    .Select(static frame => frame is null ? null : Canonicalize(frame))
                    .OrderBy(static frame => frame?.AsOfUtc)
                    .ThenBy(static frame => frame?.ReplayId, StringComparer.Ordinal)
                    .ToArray()
        };

    /// <summary>
    /// Ordinal order puts "Z" before "a". Duplicates are kept, and a null sequence gives an empty
    /// array.
    /// </summary>
    private static string[] CanonicalStrings(IEnumerable<string> values)
        => (values ?? Array.Empty<string>()).Order(StringComparer.Ordinal).ToArray();

    private static JsonSerializerOptions CreateOptions()
    {
        // Parsing is strict: property names must match the camel-case form exactly, and unknown
        // members, comments and trailing commas make deserialization throw.
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = false,
            WriteIndented = false,
            Encoder = JavaScriptEncoder.Default,
            AllowTrailingCommas = false,
            ReadCommentHandling = JsonCommentHandling.Disallow,
            MaxDepth = 64,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow
        };
        // The converter is registered on the options before the context is built from them, so it
        // applies to every serialize and deserialize path here.
        options.Converters.Add(new UtcDateTimeOffsetJsonConverter());
        return options;
    }

    /// <summary>
    /// Static initializers run in declaration order, so Options must stay above Context, which
    /// reads it.
    /// </summary>
    private static readonly JsonSerializerOptions Options = CreateOptions();
    private static readonly LiquidityReplayProjectionJsonContext Context = new(Options);
}
