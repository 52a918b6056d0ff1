/*
 * Contract for clearing all managed ANT devices and connecting or disconnecting one device.
 */
namespace ElneTia.Devices.Platform.AndroidAnt
{
    public interface IAndroidAntDeviceConnectorManager
    {
        void Clear();
        void DisconnectDevice(AbstractAntAndroidDevice device);
        void ConnectDevice(AbstractAntAndroidDevice device);
    }
}
