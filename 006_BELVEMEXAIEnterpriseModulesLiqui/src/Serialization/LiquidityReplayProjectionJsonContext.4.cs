/*
 * Supplies System.Text.Json metadata for two contract types, LiquidityOriginBoxV1 and
 * LiquidityPivotMarkerV1. For LiquidityOriginBoxV1 it builds the property list, a direct-write
 * serialize handler and a constructor-parameter list, and these must agree on member order and
 * index. For LiquidityPivotMarkerV1 a lazily cached type-info property goes through the options,
 * which reach Create_LiquidityPivotMarkerV1. That method prefers a converter registered at run
 * time. Otherwise it combines a creator, property and parameter initializers and a serialize
 * handler into object metadata. Reads fill values through the creator's object initializer,
 * because every property setter here throws.
 */
#pragma warning disable
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

    internal partial class LiquidityReplayProjectionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the six property entries for LiquidityOriginBoxV1 in the order FillColor,
        /// StartTimeUtc, EndTimeUtc, TopPrice, BottomPrice, Label. The serializer reads each value
        /// through the entry's Getter. Indexes 0 to 5 line up with the Position values in
        /// LiquidityOriginBoxV1CtorParamInit, so reordering one list without the other puts values
        /// on the wrong members.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LiquidityOriginBoxV1PropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length must equal the number of entries filled below. Adding a property needs a
            // larger array and a matching constructor-parameter entry.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            // Each entry has the same shape: public, non-virtual, declared on
            // LiquidityOriginBoxV1, and using the options' default converter for its type because
            // Converter is null.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // The Setter throws InvalidOperationException on any call, so values are never
                // assigned to an existing instance. Deserialization must supply them through the
                // constructor-parameter path instead.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1)obj).FillColor,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                PropertyName = "FillColor",
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1).GetProperty("FillColor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The entry is created from the values above under the given options, so naming
            // policies and converters in those options still apply to it.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // FillColor is required, so a JSON object without it fails to deserialize.
            properties[0].IsRequired = true;
            // These flags mark FillColor as non-nullable for both reading and writing. Options
            // that enforce nullable annotations then reject a null FillColor; other options let it
            // through.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1)obj).StartTimeUtc,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                PropertyName = "StartTimeUtc",
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1).GetProperty("StartTimeUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            // StartTimeUtc is a DateTimeOffset, a value type, so it gets no nullability flags and
            // only IsRequired is set.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info1);
            properties[1].IsRequired = true;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1)obj).EndTimeUtc,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                PropertyName = "EndTimeUtc",
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1).GetProperty("EndTimeUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            // EndTimeUtc follows the same pattern: it is required, and nullability does not apply
            // to a value type.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info2);
            properties[2].IsRequired = true;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<decimal>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1)obj).TopPrice,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                PropertyName = "TopPrice",
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1).GetProperty("TopPrice", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal), global::System.Array.Empty<global::System.Type>(), null),
            };
            // TopPrice is a decimal and is required. Its JSON number is read at full decimal
            // precision.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<decimal>(options, info3);
            properties[3].IsRequired = true;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<decimal>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1)obj).BottomPrice,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                PropertyName = "BottomPrice",
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1).GetProperty("BottomPrice", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal), global::System.Array.Empty<global::System.Type>(), null),
            };
            // BottomPrice mirrors TopPrice and is required as well.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<decimal>(options, info4);
            properties[4].IsRequired = true;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1)obj).Label,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                PropertyName = "Label",
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1).GetProperty("Label", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Label is neither required nor flagged non-nullable, so a payload may leave it out or
            // set it to null.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            return properties;
        }

        /// <summary>
        /// The first read asks Options.GetTypeInfo for the type, casts the result and caches it in
        /// _LiquidityPivotMarkerV1. Every later read returns the cached instance without resolving
        /// again.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1> LiquidityPivotMarkerV1
        {
            get => _LiquidityPivotMarkerV1 ?? (_LiquidityPivotMarkerV1 = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1>)Options.GetTypeInfo(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1)));
        }
        /// <summary>
        /// Builds the metadata for LiquidityPivotMarkerV1 under the given options. Each path
        /// through the method marks this context as the originating resolver.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1> Create_LiquidityPivotMarkerV1(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the options carry a converter for LiquidityPivotMarkerV1 registered at run time,
            // the type info comes from that converter and the object metadata below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1>
                {
                    // With no parameterless creator, every read goes through the parameterized
                    // creator. It unboxes args by index: 0 Timeframe, 1 PivotType, 2 PivotTimeUtc,
                    // 3 Price, 4 ProducedLevel, 5 IsPending. The indexes must match the positions
                    // in LiquidityPivotMarkerV1CtorParamInit, or a cast fails or a value lands on
                    // the wrong member.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1() { Timeframe = (string)args[0], PivotType = (global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotTypeV1)args[1], PivotTimeUtc = (global::System.DateTimeOffset)args[2], Price = (decimal)args[3], ProducedLevel = (bool)args[4], IsPending = (bool)args[5] },
                    PropertyMetadataInitializer = _ => LiquidityPivotMarkerV1PropInit(options),
                    ConstructorParameterMetadataInitializer = LiquidityPivotMarkerV1CtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = LiquidityPivotMarkerV1SerializeHandler
                };
                // The object metadata is created under the same options that were passed in.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityPivotMarkerV1>(options, objectInfo);
                // A null NumberHandling leaves number handling to the options.
                jsonTypeInfo.NumberHandling = null;
            }
            // This is set on both branches, so type info produced by a runtime converter also
            // reports this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a LiquidityOriginBoxV1 directly as a JSON object in the same member order as the
        /// property list. A null box becomes a JSON null rather than an empty object.
        /// </summary>
        private void LiquidityOriginBoxV1SerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityOriginBoxV1? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Property names come from the PropName_ fields, so the written names follow those
            // fields and not the options' naming policy.
            writer.WriteStartObject();
            // If FillColor or Label is null, WriteString emits a JSON null for that member. The
            // non-nullable flag on FillColor is not enforced on this path.
            writer.WriteString(PropName_fillColor, value.FillColor);
            // WriteString writes a DateTimeOffset as an ISO 8601 string and keeps its offset. For
            // example, 09:30 at offset +00:00 is written with the +00:00 suffix.
            writer.WriteString(PropName_startTimeUtc, value.StartTimeUtc);
            writer.WriteString(PropName_endTimeUtc, value.EndTimeUtc);
            // Decimals go out as JSON numbers, not strings. A TopPrice of 1.2500 is written as a
            // number rather than in quotes.
            writer.WriteNumber(PropName_topPrice, value.TopPrice);
            writer.WriteNumber(PropName_bottomPrice, value.BottomPrice);
            writer.WriteString(PropName_label, value.Label);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the six values the creator receives, one entry per property. Position is the
        /// index into its args array, and IsMemberInitializer marks each value as assigned through
        /// an object initializer rather than passed to a real constructor parameter. Only Label has
        /// IsNullable true, which matches its missing non-nullable flags in the property list.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] LiquidityOriginBoxV1CtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Each Name must match the PropertyName of the entry at the same index in
                // LiquidityOriginBoxV1PropInit, so that a JSON value is routed to the right
                // argument slot.
                Name = "FillColor",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "StartTimeUtc",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "EndTimeUtc",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "TopPrice",
                ParameterType = typeof(decimal),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "BottomPrice",
                ParameterType = typeof(decimal),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Label",
                ParameterType = typeof(string),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true
            }
        };
    }
}
#pragma warning restore
