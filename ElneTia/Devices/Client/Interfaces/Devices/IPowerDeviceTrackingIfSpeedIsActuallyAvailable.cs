/*
 * Combines the power and speed device contracts with a read-only HasSpeed flag.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IPowerDeviceTrackingIfSpeedIsActuallyAvailable : IPowerDevice, ISpeedDevice
    {
        bool HasSpeed { get; }
    }
}
