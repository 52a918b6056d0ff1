/*
 * Reads and writes trainer modes as JSON, choosing the concrete class on read from the integer
 * Mode property: resistance is built from Scale, erg from Power and standard from Level. Writing
 * adds no type key, so reading back depends on the serialized object itself carrying Mode.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Embedded.WebSocketDevice.Commands
{
    public class TrainerModeJsonConverter : JsonConverter
    {
        private const string typeKeyPropertyName = "Mode";

        public override bool CanConvert(Type objectType)
        {
            return typeof(ITrainerMode).IsAssignableFrom(objectType);
        }
        
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jObject = JObject.FromObject(value);
            jObject.WriteTo(writer);
        }
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var jObject = JObject.Load(reader);

            // Mode is parsed from its text as an int, so a numeric value such as 1 works while an
            // enum name would throw FormatException.
            var mode = (TrainerMode)int.Parse(jObject[typeKeyPropertyName].ToString());
            ITrainerMode result = null;
            switch (mode)
            {
                case TrainerMode.Resistance:
                    result = new ResistanceMode(float.Parse(jObject["Scale"].ToString()));
                    break;
                case TrainerMode.Erg:
                    result = new ErgMode(ushort.Parse(jObject["Power"].ToString()));
                    break;
                case TrainerMode.Standard:
                    result = new StandardMode((StandardLevel)int.Parse(jObject["Level"].ToString()));
                    break;
            }

            // Populate runs after construction so properties not passed to the constructor still
            // receive their JSON values.
            serializer.Populate(jObject.CreateReader(), result);

            return result;
        }
    }
}
