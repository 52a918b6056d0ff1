/*
 * Connection and discovery states a device reports; Connecting is first and so is the default
 * value (0).
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public enum DeviceState
    {
        Connecting,
        Connected,
        Interrupted,
        Disconnecting,
        Disconnected,
        Invalid, Initial, RequestingConnection, ResumingNormalScanning, NotConnected, ConnectionLost,
        Lost, Forgotten, Enabled, NotEligible, UsingCompetingDevice, Seized, Muted
    }
}
