/*
 * Starts a new log file in every manager, partitioned by member id, then reports all complete logs
 * to the session.
 */
using ElneTia.Devices.Studio;
using ElneTia.Interfaces;
using ElneTia.Extensions;

namespace ElneTia.Embedded.WebSocketDevice.Commands.Logging
{
    public class StartNewLogFileCommand : LogManagementCommand 
    {
        public StartNewLogFileCommand(IFileLogger fileLogger, IDeviceFileRecorder[] recorders)
            : base(fileLogger, recorders)
        {
        }

        public int? memberId;
        public override void Execute(WebSocketSession session)
        {
            // A missing id or 0 gives a null partition; any other id, such as 42, becomes the
            // partition "42".
            string partition = memberId == null || memberId == 0 ? null : memberId.ToString();
            Managers.ForEach(r =>
            {
                // Failures are swallowed per manager, so one failing manager neither stops the
                // others nor prevents the complete-log list from being sent.
                try
                {
                    r.StartNew(partition);
                }
                catch { }
            });

            SendCompleteLogs(session);
        }
    }
}
