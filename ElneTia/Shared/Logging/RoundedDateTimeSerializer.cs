/*
 * A Json.NET converter that changes only how DateTime values are written; because CanRead is
 * false, Json.NET reads dates itself and never calls ReadJson.
 */
using System;
using Newtonsoft.Json;

namespace ElneTia.Shared.Logging
{
    /// <summary>
    /// Writes a DateTime rounded to the nearest whole second.
    /// </summary>
    public class RoundedDateTimeSerializer : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(DateTime);

        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var time = (DateTime)value;
            // Adding half a second before the integer division rounds halves up: 12:00:00.5
            // becomes 12:00:01 and 12:00:00.4999999 becomes 12:00:00. Within half a second of
            // DateTime.MaxValue, the tick count goes out of range and the DateTime constructor
            // throws.
            var ticks = (time.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond;
            writer.WriteValue(new DateTime(ticks, time.Kind));
        }
    }
}
