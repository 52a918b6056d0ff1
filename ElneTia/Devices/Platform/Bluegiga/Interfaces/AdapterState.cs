/*
 * States of the Bluegiga adapter, from standby through scanning, connecting, discovery and
 * listening.
 */
namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public enum AdapterState
    {
        StandBy,
        Scanning,
        Connecting,
        FindingServices,
        FindingAttributes,
        FindingDescriptors,
        Listening
    }
}
