/*
 * Provides JSON text and BSON binary serialization on top of Newtonsoft.Json with one shared
 * configuration. The text methods pass the settings property straight to JsonConvert. The binary
 * methods build a fresh JsonSerializer on each call and copy only the converters from settings
 * into it through SetSerializerSettings. Derived classes can override both members to change the
 * configuration. Optional Newtonsoft tracing is routed to the logging service through
 * NewtonsoftLogTraceWriter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using MwLoggingService;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace PluginUtilities.Serialization {
    public class MwSerializerBase {
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Compile-time switch: while it is false, settings attaches no trace writer.
        /// </summary>
        private const bool EnableNewtonsoftTrace = false;

        /// <summary>
        /// Forwards Newtonsoft trace messages to the logger by level; Off, Verbose and any other
        /// level go to Trace. A LevelFilter of Verbose lets every message through.
        /// </summary>
        protected class NewtonsoftLogTraceWriter : ITraceWriter {
            private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            public TraceLevel LevelFilter { get { return TraceLevel.Verbose; } }
            public void Trace(TraceLevel level, string message, Exception ex) {
                switch (level) {
                    case TraceLevel.Off:
                        log.Trace(message, ex);
                        break;
                    case TraceLevel.Error:
                        log.Error(message, ex);
                        break;
                    case TraceLevel.Warning:
                        log.Warn(message, ex);
                        break;
                    case TraceLevel.Info:
                        log.Info(message, ex);
                        break;
                    case TraceLevel.Verbose:
                        log.Trace(message, ex);
                        break;
                    default:
                        log.Trace(message, ex);
                        break;
                }
            }
        }

        /// <summary>
        /// A new settings object is built on each access, so changes made to a returned instance do
        /// not persist. StringEnumConverter writes enums by name rather than by number, and
        /// Formatting.None produces compact single-line JSON.
        /// </summary>
        protected virtual JsonSerializerSettings settings { get { return new JsonSerializerSettings { Converters = { new StringEnumConverter() }, TraceWriter = (EnableNewtonsoftTrace ? new NewtonsoftLogTraceWriter() : null), Formatting = Formatting.None }; } }

        /// <summary>
        /// Only converters are copied, so the trace writer and formatting from settings do not
        /// apply to the BSON methods.
        /// </summary>
        protected virtual void SetSerializerSettings(JsonSerializer serializer) {
            foreach (JsonConverter converter in settings.Converters) { serializer.Converters.Add(converter); }
        }

        public string SerializeText(object o, TextSerializationMethod method) {
            // Null is rejected here, before JsonConvert is reached.
            if (o == null) { throw new ArgumentNullException("Object to serialize cannot be null"); }
            return JsonConvert.SerializeObject(o, settings);
        }

        public T DeserializeText<T>(string json, TextSerializationMethod method) {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
        public object DeserializeText(string json, Type type, TextSerializationMethod method) {
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        public T DeserializeTextToAnonymous<T>(string json, T type, TextSerializationMethod method) {
            return JsonConvert.DeserializeAnonymousType<T>(json, type, settings);
        }

        /// <summary>
        /// Disposing the BsonDataWriter in the stream overload also closes this MemoryStream,
        /// because CloseOutput is left at its default; ToArray still returns the bytes of a closed
        /// MemoryStream.
        /// </summary>
        public byte[] SerializeBinary(object o, BinarySerializationMethod method) {
            MemoryStream ms = new MemoryStream();
            SerializeBinary(ms, o, method);
            return ms.ToArray();
        }

        /// <summary>
        /// The given stream is closed when the writer is disposed, so a caller cannot keep using it
        /// after this returns.
        /// </summary>
        public void SerializeBinary(Stream stream, object o, BinarySerializationMethod method) {
            using (BsonDataWriter writer = new BsonDataWriter(stream)) {
                JsonSerializer serializer = new JsonSerializer();
                SetSerializerSettings(serializer);
                serializer.Serialize(writer, o);
            }
        }

        public object DeserializeBinary(byte[] bytes, Type type, BinarySerializationMethod method) {
            MemoryStream ms = new MemoryStream(bytes);
            return DeserializeBinary(ms, type, method);
        }

        public object DeserializeBinary(Stream stream, Type type, BinarySerializationMethod method) {
            using (BsonDataReader reader = new BsonDataReader(stream)) {
                JsonSerializer serializer = new JsonSerializer();
                SetSerializerSettings(serializer);
                // BSON always stores its root as a document, and a top-level collection is written
                // with index keys. The reader must therefore be told to read the root as an array
                // whenever the target type resolves to an array contract, such as List<int> or
                // string[].
                reader.ReadRootValueAsArray = serializer.ContractResolver.ResolveContract(type) is JsonArrayContract;
                return serializer.Deserialize(reader, type);
            }
        }

        public T DeserializeBinary<T>(byte[] bytes, BinarySerializationMethod method) {
            MemoryStream ms = new MemoryStream(bytes);
            return DeserializeBinary<T>(ms, method);
        }

        public T DeserializeBinary<T>(Stream stream, BinarySerializationMethod method) {
            using (BsonDataReader reader = new BsonDataReader(stream)) {
                JsonSerializer serializer = new JsonSerializer();
                SetSerializerSettings(serializer);
                // Same root-array rule as the non-generic overload, with the contract resolved
                // from T.
                reader.ReadRootValueAsArray = serializer.ContractResolver.ResolveContract(typeof(T)) is JsonArrayContract;
                return serializer.Deserialize<T>(reader);
            }
        }
    }
}
