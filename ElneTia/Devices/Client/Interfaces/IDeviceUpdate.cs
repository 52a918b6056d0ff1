/*
 * Device and value pair; both parameters are covariant, so an update for ICadenceDevice also
 * serves as one for IDevice.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceUpdate<out TDevice, out TValue> where TDevice : IDevice
    {
        TDevice Device { get; }

        TValue Value { get; }
    }
}
