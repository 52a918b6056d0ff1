/*
 * Builds CadenceDevice instances named "Cadence" only for DeviceInfo whose DeviceType is exactly
 * 122.
 */
namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    using System.Collections.Generic;
    using ElneTia.Devices.HAL.AndroidAnt;

    public class CadenceFactory : GenericDeviceFactory<CadenceDevice>
    {
        public CadenceFactory(
            System.Func<string, IDictionary<string, object>, CadenceDevice> factory)
            : base("Cadence", factory)
        {
        }

        public override bool CanCreate(DeviceInfo deviceInfo)
        {
            return deviceInfo.DeviceType == 122;
        }
    }
}
