#pragma warning disable

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization
{
    using global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
    using global::System;
    using global::System.Buffers;
    using global::System.Buffers.Text;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.IO;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Nodes;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.14.42308")]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityReplayProjectionV1))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityReplayProjectionV1[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityReplayProjectionSessionV1))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityLevelProjectionV1))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityGeometryV1))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.HorizontalLiquidityGeometryV1))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1))]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.Never)]
    internal partial class LiquidityReplayProjectionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void IReadOnlyListLiquidityTimelineEventV1SerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityTimelineEventV1> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityTimelineEventV1 element in value)
            {
                LiquidityTimelineEventV1SerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>>? _IReadOnlyListPolicyVersionV1;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>> IReadOnlyListPolicyVersionV1 => _IReadOnlyListPolicyVersionV1 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>> Create_IReadOnlyListPolicyVersionV1(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListPolicyVersionV1SerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>, global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListPolicyVersionV1SerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1 element in value)
            {
                PolicyVersionV1SerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>>? _IReadOnlyListString;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> IReadOnlyListString => _IReadOnlyListString ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<string>));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> Create_IReadOnlyListString(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<string>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListStringSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<string>, string>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListStringSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<string> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (string element in value)
            {
                writer.WriteStringValue(element);
            }

            writer.WriteEndArray();
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>? _DateTimeOffset;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> DateTimeOffset => _DateTimeOffset ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> Create_DateTimeOffset(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset>(options, out JsonTypeInfo<global::System.DateTimeOffset> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateTimeOffsetConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?>? _NullableDateTimeOffset;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> NullableDateTimeOffset => _NullableDateTimeOffset ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset?));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> Create_NullableDateTimeOffset(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset?>(options, out JsonTypeInfo<global::System.DateTimeOffset?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter<global::System.DateTimeOffset?> numberHandlingConverter = (global::System.Text.Json.Serialization.JsonConverter<global::System.DateTimeOffset?>)global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::System.DateTimeOffset>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset?>(options, numberHandlingConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>? _Int32;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32 => _Int32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long>? _Int64;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> Int64 => _Int64 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long>)Options.GetTypeInfo(typeof(long));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> Create_Int64(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<long>(options, out JsonTypeInfo<long> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<long>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int64Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>? _String;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String => _String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        protected override global::System.Text.Json.JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;
        public LiquidityReplayProjectionJsonContext() : base(null)
        {
        }

        public LiquidityReplayProjectionJsonContext(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            JsonConverter? runtimeConverter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (runtimeConverter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, runtimeConverter);
                return true;
            }

            jsonTypeInfo = null;
            return false;
        }

        private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                JsonConverter? converter = options.Converters[i];
                if (converter != null && converter.CanConvert(type))
                {
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException($"The converter '{converter.GetType()}' is not compatible with the type '{type}'.");
            }

            if (converter is JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options)!;
                if (converter is null or JsonConverterFactory)
                    throw new global::System.InvalidOperationException($"The converter '{factory.GetType()}' cannot return null or a JsonConverterFactory instance.");
            }

            return converter;
        }

        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
        {
            Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? info);
            return info;
        }

        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(decimal))
            {
                return Create_Decimal(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.CandleKeyV1))
            {
                return Create_CandleKeyV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.HorizontalLiquidityGeometryV1))
            {
                return Create_HorizontalLiquidityGeometryV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityExtensionModeV1))
            {
                return Create_LiquidityExtensionModeV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityGeometryV1))
            {
                return Create_LiquidityGeometryV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityLevelProjectionV1))
            {
                return Create_LiquidityLevelProjectionV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityLevelStatusV1))
            {
                return Create_LiquidityLevelStatusV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityLineStyleV1))
            {
                return Create_LiquidityLineStyleV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityModuleStatusV1))
            {
                return Create_LiquidityModuleStatusV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1))
            {
                return Create_LiquidityOriginBoxV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1))
            {
                return Create_LiquidityPivotMarkerV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotTypeV1))
            {
                return Create_LiquidityPivotTypeV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityReplayProjectionSessionV1))
            {
                return Create_LiquidityReplayProjectionSessionV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityReplayProjectionV1))
            {
                return Create_LiquidityReplayProjectionV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityReplayProjectionV1[]))
            {
                return Create_LiquidityReplayProjectionV1Array(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityScenarioDirectionV1))
            {
                return Create_LiquidityScenarioDirectionV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityScenarioDirectionV1?))
            {
                return Create_NullableLiquidityScenarioDirectionV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityScenarioStateV1))
            {
                return Create_LiquidityScenarioStateV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityScenarioStateV1?))
            {
                return Create_NullableLiquidityScenarioStateV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityTimelineEventV1))
            {
                return Create_LiquidityTimelineEventV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityTooltipV1))
            {
                return Create_LiquidityTooltipV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleColorV1))
            {
                return Create_OriginCandleColorV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1))
            {
                return Create_OriginCandleV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1))
            {
                return Create_PolicyVersionV1(options);
            }

            if (type == typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1))
            {
                return Create_SegmentLiquidityGeometryV1(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityLevelProjectionV1>))
            {
                return Create_IReadOnlyListLiquidityLevelProjectionV1(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1>))
            {
                return Create_IReadOnlyListLiquidityPivotMarkerV1(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityReplayProjectionV1>))
            {
                return Create_IReadOnlyListLiquidityReplayProjectionV1(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityTimelineEventV1>))
            {
                return Create_IReadOnlyListLiquidityTimelineEventV1(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>))
            {
                return Create_IReadOnlyListPolicyVersionV1(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<string>))
            {
                return Create_IReadOnlyListString(options);
            }

            if (type == typeof(global::System.DateTimeOffset))
            {
                return Create_DateTimeOffset(options);
            }

            if (type == typeof(global::System.DateTimeOffset?))
            {
                return Create_NullableDateTimeOffset(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(long))
            {
                return Create_Int64(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            return null;
        }
    }
}
