/*
 * Holds the default wheel circumference, in a static field that is writable rather than constant.
 */
namespace ElneTia.Devices.Client.Interfaces.WellKnown
{
    public class SpeedDeviceConstants
    {
        public static double DefaultWheelCircumference = 2096;
    }
}
