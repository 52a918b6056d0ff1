/*
 * Names the factory "Speed/Cadence" and builds a SpeedCadenceDevice through the supplied delegate
 * only when CanCreate matches the device type checked below.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.HAL.AndroidAnt;

namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    public class SpeedCadenceFactory : GenericDeviceFactory<SpeedCadenceDevice>
    {
        public SpeedCadenceFactory(Func<string, IDictionary<string, object>, SpeedCadenceDevice> factory) : base("Speed/Cadence", factory) { }

        public override bool CanCreate(DeviceInfo deviceInfo)
        {
            return deviceInfo.DeviceType == 121; // Speed/Cadence
        }
    }
}
