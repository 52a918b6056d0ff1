/*
 * Sends log lines to the WebSocket front end as WriteLogLine messages instead of writing files.
 * Lines written before any session is set wait in a list and are sent in order once SetSession
 * supplies one. After that, each line goes straight to the current session. Each SetSession call
 * replaces the earlier session, so later lines reach only the newest one.
 */
using System;
using System.Collections.Generic;
using ElneTia.Embedded.WebSocketDevice.Commands;
using ElneTia.Embedded.WebSocketDevice.Commands.Logging;
using ElneTia.Embedded.WebSocketDevice.Messages;
using ElneTia.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice
{
    public class WebSocketLogger : TrackingLastFileLogger, IFileLogger, ILogFileManager
    {
        public string CurrentLogFileId { get; } = "";
        private WebSocketSession _webSocketSession;
        /// <summary>
        /// Holds messages written while no session is set; SetSession sends them and then empties
        /// the list.
        /// </summary>
        private readonly List<DeviceMessage> _queuedMessages = new List<DeviceMessage>();

        public void Initialize()
        {
            SetLastInstance(this);
        }

        /// <summary>
        /// The lines go to the front end, so this logger keeps no files: no complete logs and nothing to start.
        /// </summary>
        public LogFileInfo[] GetCompleteLogs()
        {
            return new LogFileInfo[0];
        }

        public void StartNew(string partition = null)
        {
        }

        public void SetSession(WebSocketSession webSocketSession)
        {
            _webSocketSession = webSocketSession;
            // The queued lines are sent in the order they were written. Clearing afterwards keeps
            // a later session from receiving them a second time.
            foreach (var message in _queuedMessages)
            {
                _webSocketSession.SendMessage(message);
            }
            _queuedMessages.Clear();
        }

        public void WriteLine(string message, string tag, bool? indexWithLogEntries = null)
        {
            var m = new WriteLogLine()
            {
                message = message,
                tag = tag,
                indexWithLogEntries = indexWithLogEntries
            };
            if (_webSocketSession == null)
            {
                // queue it
                _queuedMessages.Add(m);
                return;
            }
            
            _webSocketSession.SendMessage(m);
        }

        public void WriteLines(IEnumerable<string> lines, string tag, bool? indexWithLogEntries = null)
        {
            // All lines become one message joined with Environment.NewLine, so ["a","b"] arrives
            // as a single entry "a" + NewLine + "b", and an empty sequence sends an empty message.
            WriteLine(string.Join(Environment.NewLine, lines), tag, indexWithLogEntries);
        }
    }
}
