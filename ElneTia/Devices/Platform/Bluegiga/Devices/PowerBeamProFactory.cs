/*
 * Builds a device for advertisements accepted by PowerBeamProDetector, choosing the class by the
 * advertised name, ignoring case: "magnus" gives CycleOpsMagnus, "hammer" gives CycleOpsHammer,
 * anything else gives PowerBeamPro.
 */
using System;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    [Preserve(AllMembers = true)]
    public class PowerBeamProFactory : PowerBeamProDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public PowerBeamProFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareAdapter)
        {
            // Checks run in order, so a name containing both words becomes a Magnus. A null name
            // fails both checks through ?. and == true and falls through.
            if (advertisingData.Name?.ToLowerInvariant().Contains("magnus") == true)
                return new CycleOpsMagnus(id, advertisingData.Name, deviceService, hardwareAdapter, _deviceScheduler);

            if (advertisingData.Name?.ToLowerInvariant().Contains("hammer") == true)
                return new CycleOpsHammer(id, advertisingData.Name, deviceService, hardwareAdapter, _deviceScheduler);


            // With no advertised name the device is called "CycleOps BLE Trainer", which does not
            // contain "powerbeam", so SkipWarmUp stays false.
            return new PowerBeamPro(id, advertisingData.Name ?? "CycleOps BLE Trainer", deviceService, hardwareAdapter, _deviceScheduler);

        }
    }
}
