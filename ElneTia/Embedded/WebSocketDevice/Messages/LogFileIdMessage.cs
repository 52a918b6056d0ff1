/*
 * Message carrying a log file id string.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class LogFileIdMessage : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Logging.LogFileId";
        
        public string LogFileId { get; }
        
        /// <summary>
        /// Unlike the other messages it has no parameterless constructor, so the id must be
        /// supplied when it is built.
        /// </summary>
        public LogFileIdMessage([NotNull] string logFileId)
        {
            LogFileId = logFileId;
        }
    }
}
