/*
 * Registers power meters under the name "Power Meter" and, through the supplied delegate, creates
 * one only for a DeviceInfo whose DeviceType is 11.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.HAL.AndroidAnt;

namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    public class PowerFactory : GenericDeviceFactory<PowerDevice>
    {
        public PowerFactory(Func<string, IDictionary<string, object>, PowerDevice> factory) : base("Power Meter", factory) { }

        public override bool CanCreate(DeviceInfo deviceInfo)
        {
            return deviceInfo.DeviceType == 11;
        }
    }
}
