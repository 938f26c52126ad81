using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization;

[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Default,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.Never)]
[JsonSerializable(typeof(LiquidityReplayProjectionV1))]
[JsonSerializable(typeof(LiquidityReplayProjectionV1[]))]
[JsonSerializable(typeof(LiquidityReplayProjectionSessionV1))]
[JsonSerializable(typeof(LiquidityLevelProjectionV1))]
[JsonSerializable(typeof(LiquidityGeometryV1))]
[JsonSerializable(typeof(HorizontalLiquidityGeometryV1))]
[JsonSerializable(typeof(SegmentLiquidityGeometryV1))]
internal partial class LiquidityReplayProjectionJsonContext : JsonSerializerContext;
