/*
 * Holds the outcome of an installer launch attempt and formats it as one log line.
 */
using System;

namespace ElneTia.Client.Desktop.Services
{
    public class ElectronInstallerResult
    {
        public Exception Exception { get; set; }
        public string InstallerFullName { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Example output: "Error: InstallerExited, Installer:
        /// C:\\Temp\\ElneTia\\ElneTia-Electron.exe".
        /// </summary>
        public string ToLogString()
        {
            // The exception text goes on its own line, and only when Exception is set; otherwise
            // the line ends after the installer name.
            string exString = string.Empty;
            if (Exception != null)
            {
                exString = $"{Environment.NewLine}{Exception}";
            }

            return $"Error: {Error}, Installer: {InstallerFullName}{exString}";
        }
    }
}
