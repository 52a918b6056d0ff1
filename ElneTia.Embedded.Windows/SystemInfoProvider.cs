/*
 * Supplies Windows device and build details for logging and reporting. OS and runtime text are
 * captured once at construction, while channel and version are read live from the parsed command
 * line. GetLogAttributes gathers these into a flat string map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ElneTia.Interfaces;

// ReSharper disable once CheckNamespace

namespace ElneTia.Embedded.Windows
{
    public class SystemInfoProvider : ISystemInfoProvider
    {
        public string Os { get; } = Environment.OSVersion.ToString();

        public string Platform { get; } = String.Format(".NET {0}; Electron", Environment.Version);

        public SystemInfoProvider()
        {
        }

        public string Channel { get { return Program.CommandLineArgs.Channel; } }

        public string DeviceName { get { return Environment.MachineName; } }

        public double DisplayDensity { get { return 1.0; } }

        public CultureInfo InstalledCulture { get { return CultureInfo.InstalledUICulture; } }

        public string PlatformAlias { get { return "Electron-Windows"; } }

        public string Version { get { return Program.CommandLineArgs.Version; } }

        /// <summary>
        /// Channel is compared with "production" ignoring case. Version 1.2.3 with Channel
        /// PRODUCTION gives 1.2.3, and with Channel Beta it gives 1.2.3-Beta.
        /// </summary>
        public string DisplayableVersion { get { return "Production".ToLowerInvariant().Equals(Channel, StringComparison.OrdinalIgnoreCase) ? Version : (Version + "-" + Channel); } }

        public string Idiom { get { return "Desktop"; } }

        public IDictionary<string, string> GetLogAttributes()
        {
            // The keys are fixed and distinct, so Add never meets a duplicate.
            var result = new Dictionary<string, string>();
            result.Add("channel", Channel);
            result.Add("commit", Program.CommandLineArgs.GitCommit);
            // Joins the current, current UI and installed culture names with semicolons, for
            // example en-US;en-US;en-GB.
            result.Add("culture", String.Join(";", CultureInfo.CurrentCulture.Name, CultureInfo.CurrentUICulture.Name, InstalledCulture.Name));
            result.Add("device", String.Join("; ", DeviceName, this.Idiom));
            result.Add("os", this.Os);
            result.Add("platform", this.Platform);
            result.Add("version", this.Version);
            return result;
        }

        public bool IsiPhoneX() {
            return false;
        }
    }
}
