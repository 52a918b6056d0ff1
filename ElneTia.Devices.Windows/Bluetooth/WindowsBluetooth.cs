/*
 * Reports Bluetooth LE availability by asking WMI for any Plug and Play device served by
 * BthLEEnum; a failed query counts as unavailable.
 */
using System;
using System.Management;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public class WindowsBluetooth
    {
        private static bool _loggedErrorOnce;

        public static bool IsAvailable()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT DeviceId FROM Win32_PnPEntity WHERE service='BthLEEnum'"))
                {
                    return (searcher.Get().Count > 0);
                }
            }
            catch (Exception ex)
            {
                // The flag is set after the first failure, so only that exception is logged and
                // later ones return false silently.
                if (!_loggedErrorOnce)
                {
                    ElneTia.TrackingLastFileLogger.LastInstance?.WriteLine($"QueryPropertyMatch - Exception{Environment.NewLine}{ex}", "BluetoothHardwareConnector");
                }
                _loggedErrorOnce = true;
            }

            return false;
        }
    }
}
