using Newtonsoft.Json;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// JSON conversion with Newtonsoft's defaults, as the API client uses.
    /// </summary>
    public class JsonConvertService : IJsonConvert
    {
        public string SerializeObject(object value) => JsonConvert.SerializeObject(value);

        public T DeserializeObject<T>(string value) => JsonConvert.DeserializeObject<T>(value);
    }
}
