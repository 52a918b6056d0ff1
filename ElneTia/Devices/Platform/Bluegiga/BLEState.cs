/*
 * States a BLE device moves through, from initial search to connecting, discovery, notification
 * setup, listening, active and disconnected.
 */
namespace ElneTia.Devices.Platform.Bluegiga
{
    public enum BLEState
    {
        Initial,
        Searching,
        Connecting,
        FindingServices,
        FindingAttributes,
        FindingDescriptors,
        ChannelEnablingNotifications,
        EnablingNotifications,
        EnablingIndications,
        Listening,
        Active,
        Disconnected
    } ;
}
