/*
 * Kinetic spindown outcomes: success, failure, too slow, too fast or middle.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public enum KineticSpindownStatus
    {
        Success,
        Failure,
        TooSlow,
        TooFast,
        Middle
    }
}
