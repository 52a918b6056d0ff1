/*
 * Auto-zero setting; Off is 0, On is 1 and NotSupported is fixed at 0xFF (255).
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public enum AutoZeroStatus
    {
        Off,
        On,
        NotSupported = 0xFF
    }

}
