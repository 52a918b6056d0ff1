/*
 * Implements IJsonConvert by passing each call straight to Json.NET's static JsonConvert, with no
 * settings of its own.
 */
using ElneTia.Shared.Services.Interfaces;
using Newtonsoft.Json;

namespace ElneTia.Shared.Services.Services
{
    public class NewtonsoftJsonConvert : IJsonConvert
    {
        public string SerializeObject(object value) => JsonConvert.SerializeObject(value);

        public T DeserializeObject<T>(string value) => JsonConvert.DeserializeObject<T>(value);
    }
}
