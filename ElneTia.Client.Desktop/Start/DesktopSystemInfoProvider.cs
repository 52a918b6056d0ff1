using System;
using System.Collections.Generic;
using System.Globalization;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF shell's system information, in the form of the device services'
    /// providers: the version is this program's assembly version, the channel is Development (the
    /// desktop start has no channel option) and the OS is what the runtime reports.
    /// </summary>
    public class DesktopSystemInfoProvider : ISystemInfoProvider
    {
        public string Os { get; } = Environment.OSVersion.ToString();

        public string Platform { get; } = String.Format(".NET {0}; Desktop", Environment.Version);

        public string Channel => "Development";

        public string DeviceName => Environment.MachineName;

        public double DisplayDensity => 1.0;

        public CultureInfo InstalledCulture => CultureInfo.InstalledUICulture;

        public string PlatformAlias => "Desktop";

        public string Version { get; } = typeof(DesktopSystemInfoProvider).Assembly.GetName().Version.ToString(3);

        /// <summary>
        /// The bare version on Production, otherwise with the channel appended, e.g. "1.0.0-Development".
        /// </summary>
        public string DisplayableVersion => "Production".Equals(Channel, StringComparison.OrdinalIgnoreCase) ? Version : Version + "-" + Channel;

        public string Idiom => "Desktop";

        public IDictionary<string, string> GetLogAttributes()
        {
            return new Dictionary<string, string>
            {
                {"channel", Channel},
                {"culture", String.Join(";", CultureInfo.CurrentCulture.Name, CultureInfo.CurrentUICulture.Name, InstalledCulture.Name)},
                {"device", String.Join("; ", DeviceName, Idiom)},
                {"os", Os},
                {"platform", Platform},
                {"version", Version},
            };
        }

        public bool IsiPhoneX() => false;
    }
}
