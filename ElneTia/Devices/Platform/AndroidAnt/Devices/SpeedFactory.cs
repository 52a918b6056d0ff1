/*
 * Names the factory "Speed" and creates a SpeedDevice through the supplied delegate only for a
 * DeviceInfo whose DeviceType is 123.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.HAL.AndroidAnt;

namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    public class SpeedFactory : GenericDeviceFactory<SpeedDevice>
    {
        public SpeedFactory(Func<string, IDictionary<string, object>, SpeedDevice> factory) : base("Speed", factory) { }

        public override bool CanCreate(DeviceInfo deviceInfo)
        {
            return deviceInfo.DeviceType == 123;
        }
    }
}
