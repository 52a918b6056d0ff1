/*
 * Converts socket commands to and from JSON, adding a commandType key computed from the runtime
 * type on write. On read it maps that key back to a type, has the injected kernel create an
 * instance, and then copies the rest of the JSON onto it.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;

namespace ElneTia.Embedded.WebSocketDevice.Commands
{
    /// <summary>
    /// SocketCommandJsonConverter will serialize objects to json with an added 'commandType' property, and deserialize
    /// to any derived type of ISocketCommand, based on the presence of that type key property.
    /// </summary>
    public class SocketCommandJsonConverter : JsonConverter
    {
        [NotNull]
        private readonly IKernel _kernel;

        private const string typeKeyPropertyName = "commandType";

        public SocketCommandJsonConverter([NotNull]IKernel kernel)
        {
            _kernel = kernel;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(ISocketCommand).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jObject = JObject.FromObject(value);

            var typeKey = SocketCommandTypesUtil.GetTypeKey(value.GetType());
            // AddFirst puts the key before the object's own properties in the output.
            jObject.AddFirst(new JProperty(typeKeyPropertyName, typeKey));

            jObject.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var jObject = JObject.Load(reader);

            var typeKey = jObject[typeKeyPropertyName].Value<string>();
            var type = SocketCommandTypesUtil.GetType(typeKey);

            // Creating the command through the kernel lets it receive injected dependencies before
            // its JSON values are filled in.
            var target = _kernel.Get(type);

            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }
    }
}
