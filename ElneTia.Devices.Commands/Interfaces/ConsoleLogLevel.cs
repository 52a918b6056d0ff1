/*
 * Severity levels sent with console messages, ordered Off, Fatal, Error, Warn, Info, Debug, Trace.
 */
using System;

namespace ElneTia.Devices.Commands.Interfaces
{
    [Flags]
    public enum ConsoleLogLevel
    {
        Off = 0,
        Fatal,
        Error,
        Warn,
        Info,
        Debug,
        Trace
    }
}
