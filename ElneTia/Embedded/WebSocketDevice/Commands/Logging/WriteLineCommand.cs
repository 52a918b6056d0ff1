/*
 * An incoming logging command with tag, message and optional indexing flag, plus a matching
 * outgoing device message of type Logging.WriteLine.
 */
using System;
using ElneTia.Embedded.WebSocketDevice.Messages;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Commands.Logging
{
    public class WriteLineCommand : ISocketCommand
    {
        public string tag;
        public string message;
        public bool? indexWithLogEntries;
        public void Execute(WebSocketSession session)
        {

        }
    }

    public class WriteLogLine : DeviceMessage
    {
        /// <summary>
        /// Hides the base Type constant so this message carries its own type string.
        /// </summary>
        [JsonProperty]
        public new const string Type = "Logging.WriteLine";
        public string tag;
        public string message;
        public bool? indexWithLogEntries;
    }
}
