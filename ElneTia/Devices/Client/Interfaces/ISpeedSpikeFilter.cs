/*
 * Returns a speed update for each speed update, unlike IDeviceUpdateFilter, which returns a bool.
 */
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface ISpeedSpikeFilter
    {
        IDeviceUpdate<ISpeedDevice, double?> Filter(IDeviceUpdate<ISpeedDevice, double?> update);
    }
}
