/*
 * Device that accepts a target tilt as a double and returns nothing.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ITiltDevice : IDevice
    {
        void SetTargetTilt(double tilt);
    }
}
