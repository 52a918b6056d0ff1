/*
 * Simplified network labels with four values; Other is the zero default.
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    public enum UserFriendlyNetworkType
    {
        Other,
        Bluetooth,
        Ant,
        Dualband
    }
}
