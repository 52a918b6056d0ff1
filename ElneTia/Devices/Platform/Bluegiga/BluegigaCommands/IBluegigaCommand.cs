using System;
using System.Reactive;
using Bluegiga;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
    /// <summary>
    /// A command sent to the Bluegiga dongle through BGLib.
    /// </summary>
    public interface IBluegigaCommand
    {
        /// <summary>
        /// Text written to the log when the command is sent.
        /// </summary>
        string GetLogString();
        /// <summary>
        /// Allows for command to be resent if NACK is received
        /// </summary>
        byte[] GetRaw(BGLib bgLib);
        /// <summary>
        /// Command is considered finished when OnNext is raised with the expected response.
        /// Error state is communicated via OnCompleted
        /// </summary>
        IObservable<ushort> IsFinished(BGLib bgLib);
    }
}
