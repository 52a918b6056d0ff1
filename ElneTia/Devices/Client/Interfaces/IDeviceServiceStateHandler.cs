/*
 * Callback pair telling a handler that a device connected or did not.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceServiceStateHandler
    {
        void OnDeviceConnected(IDevice device);

        void OnDeviceNotConnected(IDevice device);
    }
}
