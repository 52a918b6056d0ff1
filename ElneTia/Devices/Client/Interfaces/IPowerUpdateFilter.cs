/*
 * Filter contract for power updates carrying nullable integer values.
 */
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IPowerUpdateFilter : IDeviceUpdateFilter<IPowerDevice, int?>
    {
    }
}
