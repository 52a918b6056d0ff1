/*
 * Supplies device and build details for a macOS desktop host. Channel, Version and the commit come
 * from MainClass.CommandLineArguments; machine name, cultures and OS version come from the
 * runtime. GetLogAttributes builds a new dictionary of these values on each call, and Os and
 * Platform are computed once per instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Foundation;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Embedded.Mac
{
    /// <summary>
    /// Keeps every member from being stripped by the Xamarin linker.
    /// </summary>
    [Foundation.Preserve(AllMembers = true)]
    public class SystemInfoProvider : ISystemInfoProvider
    {
        public string Channel
        {
            get { return MainClass.CommandLineArguments.Channel; }
        }

        public string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public double DisplayDensity
        {
            get
            {
                // Fixed at 1.0, whatever the actual screen.
                return 1.0;
            }
        }

        public CultureInfo InstalledCulture {
            get { return CultureInfo.InstalledUICulture; }
        }

        public string PlatformAlias
        {
            get { return "Electron-Mac"; }
        }

        public string Version
        {
            get { return MainClass.CommandLineArguments.Version; }
        }

        public string DisplayableVersion
        {
            // A Channel of "production" in any case yields just Version, e.g. "1.2.0"; "Beta"
            // yields "1.2.0-Beta", and a null Channel yields "1.2.0-".
            get { return "Production".Equals(Channel, StringComparison.OrdinalIgnoreCase) ? Version : $"{Version}-{Channel}"; }
        }

        public string Idiom { get { return "Desktop"; } }

        public IDictionary<string, string> GetLogAttributes()
        {
            // The using block disposes the watch even if an Add throws.
            using (Profiler.Watch())
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("channel",        Channel);
                attributes.Add("commit",         MainClass.CommandLineArguments.GitCommit);
                // Joins current, current UI and installed UI culture names, e.g. "en-US;en-US;en".
                attributes.Add("culture",        String.Join(";", CultureInfo.CurrentCulture.Name, CultureInfo.CurrentUICulture.Name, InstalledCulture.Name));
                attributes.Add("device",         DeviceName + "; " + Idiom);
                attributes.Add("os",             Os);
                attributes.Add("platform",       Platform);
                attributes.Add("version",        Version);

                return attributes;
            }
        }

        /// <summary>
        /// Always false on this desktop platform.
        /// </summary>
        public bool IsiPhoneX()
        {
            return false;
        }

        /// <summary>
        /// Gets information about the OS this device is running.
        /// </summary>
        public string Os { get; } = $"macOS {NSProcessInfo.ProcessInfo.OperatingSystemVersionString}";

        /// <summary>
        /// Gets information about the platform this device runs on.
        /// </summary>
        public string Platform { get; } = $"Mono {Environment.Version}; Electron";
    }
}
