/*
 * Factory contract: CanCreate tells whether a DeviceInfo suits this factory, and Create builds the
 * matching Android ANT device from it.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.AndroidAnt;

namespace ElneTia.Devices.Platform.AndroidAnt
{
    public abstract class DeviceFactory
    {
        public abstract AbstractAntAndroidDevice Create(string id, DeviceInfo deviceInfo, IDeviceService deviceService, IAndroidAntDeviceConnectorManager androidAntDeviceConnectorManager);

        public abstract bool CanCreate(DeviceInfo deviceInfo);
    }
}
