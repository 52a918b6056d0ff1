using System;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    /// <summary>
    /// Writes each command message to the console with its level.
    /// </summary>
    public class ConsoleViewUpdater : IConsoleViewUpdater
    {
        public void UpdateView(string message, ConsoleLogLevel level = ConsoleLogLevel.Off)
        {
            Console.WriteLine($"[{level}] {message}");
        }
    }
}
