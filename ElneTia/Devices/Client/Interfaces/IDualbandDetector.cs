/*
 * Compares two devices and returns a DualbandMatchedResult rather than a bool.
 */
using ElneTia.Devices.Client.DualbandDetection;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDualbandDetector
    {
        DualbandMatchedResult GetDeviceMatch(IDevice device1, IDevice device2);
    }
}
