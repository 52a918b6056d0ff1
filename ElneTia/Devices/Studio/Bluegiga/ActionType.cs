/*
 * Byte codes separating received Bluegiga traffic from transmitted traffic.
 */
namespace ElneTia.Devices.Studio.Bluegiga
{
    public enum ActionType: byte
    {
        Reception           = 0,
        Transmission        = 1,
    }
}
