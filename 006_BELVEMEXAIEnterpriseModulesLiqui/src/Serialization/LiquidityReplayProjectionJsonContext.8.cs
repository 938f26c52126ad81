/*
 * Supplies System.Text.Json metadata for three contract types: OriginCandleV1, PolicyVersionV1 and
 * SegmentLiquidityGeometryV1. Each Create_ method first checks whether the options carry a runtime
 * custom converter for its type, and only otherwise builds object metadata. For reading, the
 * metadata gathers the JSON values into an args array by position and builds the instance through
 * an init-only object initializer. For writing, a handler emits the properties directly using
 * cached PropName_ fields. Public type-info properties resolve through Options.GetTypeInfo and
 * cache the result in a backing field.
 */
#pragma warning disable
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization
{
    using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    
    internal partial class LiquidityReplayProjectionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns the metadata for OriginCandleV1. Every path ends with OriginatingResolver set to
        /// this context, whether or not a custom converter was found.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1> Create_OriginCandleV1(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options carry a converter for OriginCandleV1, this call yields type info
            // built around that converter and the block below is skipped. Otherwise it returns
            // false and the object metadata is assembled here.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless path. Deserialization fills
                // args by the positions in OriginCandleV1CtorParamInit: args[0] is Key, args[1] is
                // Close and args[2] is Color. The creator lambda casts each slot by the same
                // index, so changing the order on one side only puts the wrong value in a slot,
                // and the cast (for example to decimal) throws InvalidCastException.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1() { Key = (global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.CandleKeyV1)args[0], Close = (decimal)args[1], Color = (global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleColorV1)args[2] },
                    PropertyMetadataInitializer = _ => OriginCandleV1PropInit(options),
                    ConstructorParameterMetadataInitializer = OriginCandleV1CtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = OriginCandleV1SerializeHandler
                };
                
                // CreateObjectInfo combines the creator, the lazily run property and parameter
                // initializers, and the fast serialize handler into one JsonTypeInfo bound to
                // these options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling on the type sets no per-type override, so number handling
                // falls back to the options-level setting.
                jsonTypeInfo.NumberHandling = null;
            }
    
            // Marks this context as the resolver the metadata came from. This runs on both the
            // converter path and the object path.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Builds the three property entries in the order Key, Close, Color, at indexes 0 to 2. The
        /// array length must equal the number of entries filled.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OriginCandleV1PropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.CandleKeyV1>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1)obj).Key,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1).GetProperty("Key", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.CandleKeyV1), types: global::System.Type.EmptyTypes, modifiers: null),
            };
            // Converter is null in info0, so the converter for CandleKeyV1 is looked up from the
            // options when the property info is created.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // IsRequired makes deserialization fail with a JsonException when the JSON object has
            // no Key property. No default instance is built in that case.
            properties[0].IsRequired = true;
            // Key is marked non-nullable for both reading and writing. The serializer enforces
            // these flags only when the options ask for nullable annotations to be respected.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<decimal>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1)obj).Close,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Close",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1).GetProperty("Close", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(decimal), types: global::System.Type.EmptyTypes, modifiers: null),
            };
            // Close is a decimal value type, so it cannot be null and needs no nullability flags.
            // Only the required flag is set.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // A JSON object without Close is rejected instead of deserializing to 0.
            properties[1].IsRequired = true;
            // Color uses the options' converter for OriginCandleColorV1 because Converter is null.
            // Whether it is read as a name or a number depends on that converter.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleColorV1>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1)obj).Color,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Color",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1).GetProperty("Color", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleColorV1), types: global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            // All three OriginCandleV1 properties are required. Omitting any one of them makes
            // deserialization fail.
            properties[2].IsRequired = true;
            return properties;
        }
        /// <summary>
        /// The fast write path for OriginCandleV1. A null instance is written as the JSON null
        /// literal. Otherwise it writes an object with the properties in a fixed order: Key, Close,
        /// Color. The property names come from the PropName_ fields, not from the PropertyName
        /// strings in the metadata.
        /// </summary>
        private void OriginCandleV1SerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleV1? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_key);
            // Key is written by calling CandleKeyV1SerializeHandler directly on the same writer,
            // so it appears as a nested object without another JsonSerializer dispatch.
            CandleKeyV1SerializeHandler(writer, value.Key);
            // Close is written as a JSON number straight from the decimal, with no string quoting.
            writer.WriteNumber(PropName_close, value.Close);
            writer.WritePropertyName(PropName_color);
            // Color goes through JsonSerializer with the OriginCandleColorV1 type info. That keeps
            // the enum's converter in charge of how the value is written, which a direct
            // WriteNumber would skip.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Color, OriginCandleColorV1);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Describes the initializer slots that deserialization fills. Each Name is paired with the
        /// property of the same name, and Position is the args index used by the creator lambda.
        /// IsMemberInitializer means each slot feeds an init-only property, not a real constructor
        /// parameter.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OriginCandleV1CtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
                new()
                {
                    // Key at position 0 is marked non-nullable, matching its property metadata.
                    Name = "Key",
                    ParameterType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.CandleKeyV1),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Close",
                    ParameterType = typeof(decimal),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Color",
                    ParameterType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.OriginCandleColorV1),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
        };
        
        /// <summary>
        /// On first access this resolves the PolicyVersionV1 metadata through Options.GetTypeInfo
        /// and stores it in _PolicyVersionV1. Later reads return the stored instance. The ??= is
        /// not synchronized, so concurrent first reads may each resolve, and the last one stored
        /// wins.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1> PolicyVersionV1
        {
            get => this._PolicyVersionV1 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>)Options.GetTypeInfo(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1));
        }
        
        /// <summary>
        /// Follows the same pattern as Create_OriginCandleV1. A runtime custom converter is used if
        /// present; otherwise object metadata is built for the two string members.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1> Create_PolicyVersionV1(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered in the options for PolicyVersionV1 takes precedence over the
            // metadata below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1> jsonTypeInfo))
            {
                // args[0] is PolicyId and args[1] is Version, matching positions 0 and 1 in
                // PolicyVersionV1CtorParamInit. Both are cast to string, and neither lambda checks
                // them for null.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1() { PolicyId = (string)args[0], Version = (string)args[1] },
                    PropertyMetadataInitializer = _ => PolicyVersionV1PropInit(options),
                    ConstructorParameterMetadataInitializer = PolicyVersionV1CtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = PolicyVersionV1SerializeHandler
                };
                
                // Binds the metadata to these options. Property and parameter initializers are
                // only delegates here, so their arrays are built later when the serializer needs
                // them.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
    
            // This is set even when the converter path supplied the type info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes PolicyId at index 0 and Version at index 1. Both use the options' string
        /// converter, since Converter is null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PolicyVersionV1PropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1)obj).PolicyId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PolicyId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1).GetProperty("PolicyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // A missing PolicyId in the JSON fails deserialization instead of leaving the property
            // unset.
            properties[0].IsRequired = true;
            // PolicyId is declared non-nullable. With nullable annotations respected in the
            // options, reading a JSON null here fails.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1),
                Converter = null,
                Getter = static obj => ((global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1)obj).Version,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // Version carries the same required and non-nullable rules as PolicyId. A JSON object
            // missing either string is rejected.
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }
        /// <summary>
        /// Writes PolicyVersionV1 as an object with PolicyId, then Version. A null instance is
        /// written as the JSON null literal.
        /// </summary>
        private void PolicyVersionV1SerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.PolicyVersionV1? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            // WriteString writes the JSON null literal if PolicyId is null. No nullability check
            // is made on this path.
            writer.WriteString(PropName_policyId, value.PolicyId);
            writer.WriteString(PropName_version, value.Version);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Both slots are non-nullable strings that fill init-only properties. Their positions 0
        /// and 1 must match the indexes read by the creator lambda in Create_PolicyVersionV1.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] PolicyVersionV1CtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
                new()
                {
                    Name = "PolicyId",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Version",
                    ParameterType = typeof(string),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
        };
        
        /// <summary>
        /// Caches the SegmentLiquidityGeometryV1 metadata in _SegmentLiquidityGeometryV1 after the
        /// first Options.GetTypeInfo call, with the same unsynchronized first-access behaviour as
        /// PolicyVersionV1.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1> SegmentLiquidityGeometryV1
        {
            get => this._SegmentLiquidityGeometryV1 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1>)Options.GetTypeInfo(typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1));
        }
        
        /// <summary>
        /// Builds metadata for the five-member geometry type. The property and parameter details
        /// are taken from SegmentLiquidityGeometryV1PropInit and
        /// SegmentLiquidityGeometryV1CtorParamInit.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1> Create_SegmentLiquidityGeometryV1(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the options register a converter for SegmentLiquidityGeometryV1, that converter
            // handles the type and the object metadata below is not built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1> jsonTypeInfo))
            {
                // The args slots run 0 to 4 as T1Utc, P1, T2Utc, P2, ExtensionMode. Those
                // positions must agree with SegmentLiquidityGeometryV1CtorParamInit, or a value
                // lands in the wrong slot and its cast, such as to DateTimeOffset, throws.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1() { T1Utc = (global::System.DateTimeOffset)args[0], P1 = (decimal)args[1], T2Utc = (global::System.DateTimeOffset)args[2], P2 = (decimal)args[3], ExtensionMode = (global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityExtensionModeV1)args[4] },
                    PropertyMetadataInitializer = _ => SegmentLiquidityGeometryV1PropInit(options),
                    ConstructorParameterMetadataInitializer = SegmentLiquidityGeometryV1CtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.SegmentLiquidityGeometryV1).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = SegmentLiquidityGeometryV1SerializeHandler
                };
                
                // As with the other types, the property and parameter arrays are built later
                // through the delegates, and output is written by
                // SegmentLiquidityGeometryV1SerializeHandler.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // No per-type number handling is set, so the options-level setting applies to P1
                // and P2.
                jsonTypeInfo.NumberHandling = null;
            }
    
            // Sets this context as the resolver the metadata came from, on both the converter path
            // and the object path, before returning.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
