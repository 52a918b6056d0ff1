using System.IO;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF shell's screen and machine queries: manufacturer and model are what
    /// the OS tells in /sys/class/dmi/id where it has that; the screen size is not known without a
    /// window, so it is not tracked (null values are skipped).
    /// </summary>
    public class DesktopClientDeviceInfoTracker : ClientDeviceInfoTracker
    {
        public DesktopClientDeviceInfoTracker(IActionTracker actionTracker, IMessageBus bus) : base(actionTracker, bus)
        {
        }

        protected override string GetClientDeviceScreenDimensions() => null;

        protected override string GetClientDeviceManufacturer() => ReadDmi("sys_vendor");

        protected override string GetClientDeviceModel() => ReadDmi("product_name");

        private static string ReadDmi(string name)
        {
            var path = Path.Combine("/sys/class/dmi/id", name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
