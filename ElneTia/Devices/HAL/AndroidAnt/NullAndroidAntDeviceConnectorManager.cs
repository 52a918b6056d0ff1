/*
 * No-op Android ANT device connector manager. Clearing, connecting and disconnecting devices all
 * do nothing.
 */
using ElneTia.Devices.Platform.AndroidAnt;

namespace ElneTia.Devices.HAL.AndroidAnt
{
    public class NullAndroidAntDeviceConnectorManager : IAndroidAntDeviceConnectorManager
    {
        public void Clear()
        {
        }

        public void DisconnectDevice(AbstractAntAndroidDevice device)
        {
        }

        public void ConnectDevice(AbstractAntAndroidDevice device)
        {
        }
    }
}
