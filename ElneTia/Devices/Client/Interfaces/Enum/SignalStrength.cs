/*
 * Four signal levels, ordered from None (0) up to Full (3).
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    public enum SignalStrength
    {
        None,
        Low,
        Half,
        Full
    }
}
