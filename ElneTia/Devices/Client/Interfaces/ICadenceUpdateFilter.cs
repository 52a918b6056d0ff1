/*
 * Filter contract for cadence updates carrying nullable integer values.
 */
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface ICadenceUpdateFilter : IDeviceUpdateFilter<ICadenceDevice, int?>
    {
    }
}
