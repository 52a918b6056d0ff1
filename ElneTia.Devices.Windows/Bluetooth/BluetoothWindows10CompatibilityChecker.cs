/*
 * Decides whether the operating system text from the system-info provider is new enough by
 * extracting the first three-part dotted number and checking its first and third parts.
 */
using System;
using System.Text.RegularExpressions;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public class BluetoothWindows10CompatibilityChecker : IBluetoothWindows10CompatibilityChecker
    {
        private readonly ISystemInfoProvider _systemInfoProvider;
        private const string Pattern = "(\\d+)(\\.)(\\d+)(\\.)(\\d+)";

        public BluetoothWindows10CompatibilityChecker(ISystemInfoProvider systemInfoProvider) =>
            _systemInfoProvider = systemInfoProvider;

        public bool IsCompatible
        {
            get
            {
                try
                {
                    var r = new Regex(Pattern);
                    var match = r.Match(_systemInfoProvider.Os);
                    if (match.Success)
                    {
                        // Splitting on dots gives the first, second and third parts; text
                        // containing 10.0.19045 yields 10, 0 and 19045, which passes.
                        var thisWindows10Build = match.Value.Split(new[] { '.' });
                        // You need a minimum version of Windows 10.0.17134, or Windows 11.
                        if (Convert.ToInt32(thisWindows10Build[0]) == 10 &&
                            Convert.ToInt32(thisWindows10Build[2]) >= 17134)
                        {
                            return true;
                        }
                        else if (Convert.ToInt32(thisWindows10Build[0]) >= 11)
                        {
                            return true;
                        }
                    }       
                }
                catch (Exception)
                {
                    // ignore this exception and fall back to return false
                }
                // No match, a null Os value or any conversion error ends here as not compatible.
                return false;
            }
        }
  }
}
