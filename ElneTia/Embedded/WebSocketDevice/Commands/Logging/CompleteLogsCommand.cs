using System;
using JetBrains.Annotations;
using ElneTia.Devices.Studio;
using ElneTia.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice.Commands.Logging
{
    /// <summary>
    /// A command to the device server to send back a complete list of any logs available via the API.
    /// </summary>
    public class CompleteLogsCommand : LogManagementCommand
    {
        /// <summary>
        /// Takes its dependencies from the kernel when the command is deserialized.
        /// </summary>
        public CompleteLogsCommand(
            [NotNull] IFileLogger fileLogger,
            [NotNull] IDeviceFileRecorder[] recorders) : base(fileLogger, recorders)
        {
        }

        public override void Execute(WebSocketSession session)
        {
            // A null session throws before any logs are gathered.
            if (session == null) throw new ArgumentNullException(nameof(session));

            // Tell the client about the resulting logs
            SendCompleteLogs(session);
        }
    }
}
