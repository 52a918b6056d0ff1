/*
 * Filter contract for speed updates carrying nullable double values.
 */
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface ISpeedUpdateFilter : IDeviceUpdateFilter<ISpeedDevice, double?>
    {
    }
}
