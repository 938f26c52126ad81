/*
 * Serializes a ZigZagTrendResult to compact JSON, writing enums such as the trend direction as
 * their names rather than numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace BELVEMEX.AI.Enterprise.Library.Services;
public static class ZigZagSnapshotJson
{
public static readonly JsonSerializerOptions Options = new()
{
WriteIndented = false,
Converters = { new JsonStringEnumConverter() }
};
public static string Serialize(ZigZagTrendResult result)
    => JsonSerializer.Serialize(result, Options);
}
