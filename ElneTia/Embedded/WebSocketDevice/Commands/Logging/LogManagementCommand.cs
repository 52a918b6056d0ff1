/*
 * Base class for log-file commands. It gathers the file logger and any device file recorders into
 * one list of managers, and can send the session a CompleteLogs message listing every finished log
 * across them, sorted by file name. Subclasses act on Managers in Execute and then call
 * SendCompleteLogs.
 */
using System.Linq;
using ElneTia.Devices.Studio;
using ElneTia.Embedded.WebSocketDevice.Messages;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.NonPortable.Extensions;

namespace ElneTia.Embedded.WebSocketDevice.Commands.Logging
{
    public abstract class LogManagementCommand : ISocketCommand
    {
        private readonly IFileLogger _fileLogger;
        protected LogManagementCommand(IFileLogger fileLogger, IDeviceFileRecorder[] recorders)
        {
            _fileLogger = fileLogger ?? throw new System.ArgumentNullException(nameof(fileLogger));
            // The file logger always comes first, followed by the recorders in their given order.
            // A null recorders array counts as empty, so Managers has at least one entry.
            Managers = new ILogFileManager[] {_fileLogger}.Concat(recorders ?? new IDeviceFileRecorder[0]).ToArray();
        }

        protected ILogFileManager[] Managers { get; }

        protected void SendCompleteLogs(WebSocketSession session)
        {
            // Each manager's complete logs are flattened into one array sorted by file name. Each
            // file is turned into a LogInfo whose Path is a file URL.
            var completeLogs = Managers
                  .SelectMany(x => x.GetCompleteLogs())
                  .OrderBy(x => x.File.Name)
                  .Select(x => new LogInfo()
                  {
                      Name = x.Name,
                      Partition = x.Partition,
                      Path = x.File.ToFileUrl(),
                      Type = x.Type
                  })
                  .ToArray();

            session.SendMessage(new CompleteLogs()
            {
                Logs = completeLogs
            });
        }
        public abstract void Execute(WebSocketSession session);
    }
}
