using System.Text.Json;
using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization;

/// <summary>
/// Writes every DateTimeOffset in UTC; reads the offset as written, so the validator still sees it.
/// </summary>
internal sealed class UtcDateTimeOffsetJsonConverter : JsonConverter<DateTimeOffset>
{
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.GetDateTimeOffset();

    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToUniversalTime());
}
