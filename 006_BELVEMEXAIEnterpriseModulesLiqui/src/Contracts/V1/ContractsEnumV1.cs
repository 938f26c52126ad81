/*
 * Enums used in the V1 contracts, each given a JsonStringEnumConverter so it is written to and
 * read from JSON as its member name, not as a number.
 */
using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

[JsonConverter(typeof(JsonStringEnumConverter<LiquidityPivotTypeV1>))]
public enum LiquidityPivotTypeV1 { High, Low }

[JsonConverter(typeof(JsonStringEnumConverter<OriginCandleColorV1>))]
public enum OriginCandleColorV1 { Green, Red, Doji }

[JsonConverter(typeof(JsonStringEnumConverter<LiquidityLevelStatusV1>))]
public enum LiquidityLevelStatusV1 { Active, Mitigated, Invalidated, Expired }

[JsonConverter(typeof(JsonStringEnumConverter<LiquidityScenarioDirectionV1>))]
public enum LiquidityScenarioDirectionV1 { Long, Short }

[JsonConverter(typeof(JsonStringEnumConverter<LiquidityScenarioStateV1>))]
public enum LiquidityScenarioStateV1
{
    Detected,
    Active,
    Mitigated,
    WaitingForMss,
    MssConfirmed,
    Alerted,
    WaitingForLowerTimeframeGap,
    WaitingForGap,
    GapDetected,
    CandidateReady,
    Completed,
    Invalidated,
    Expired
}

[JsonConverter(typeof(JsonStringEnumConverter<LiquidityExtensionModeV1>))]
public enum LiquidityExtensionModeV1 { None, Right }

[JsonConverter(typeof(JsonStringEnumConverter<LiquidityModuleStatusV1>))]
public enum LiquidityModuleStatusV1 { Ready, Unconfigured, Degraded }
