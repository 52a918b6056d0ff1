/*
 * Message listing available logs, each as a LogInfo with name, path, partition and type strings.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class CompleteLogs : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Logging.CompleteLogs";
        // Non-const fields required for proper serialization
        public LogInfo[] Logs { get; set; }
    }

    /// <summary>
    /// Settable properties let Json.NET both write and fill each entry.
    /// </summary>
    public class LogInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Partition { get; set; }
        public string Type { get; set; }
    }
}
