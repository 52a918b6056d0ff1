/*
 * Writes byte arrays as JSON arrays of numbers and reads them back, instead of the base64 string
 * Json.NET uses by default. Null maps to JSON null in both directions.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElneTia.Embedded
{
    /// <summary>
    /// Byte arrays travel in the test messages as JSON arrays of numbers, e.g. [16, 1, 200].
    /// </summary>
    public class ByteArrayConverter : JsonConverter<byte[]>
    {
        public override void WriteJson(JsonWriter writer, byte[] value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartArray();
            foreach (var item in value)
            {
                writer.WriteValue(item);
            }
            writer.WriteEndArray();
        }

        public override byte[] ReadJson(JsonReader reader, Type objectType, byte[] existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // JArray.Load needs the reader on an array start, and each element then goes through
            // JToken's explicit byte conversion.
            return reader.TokenType == JsonToken.Null ? null : JArray.Load(reader).Select(x => (byte)x).ToArray();
        }
    }
}
