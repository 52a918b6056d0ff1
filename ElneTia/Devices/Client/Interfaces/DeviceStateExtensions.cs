/*
 * Tells whether a device state shows that the user wants a connection. Requesting, connecting and
 * connected states do, and the other states don't.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public static class DeviceStateExtensions
    {
        public static bool ShowsUserIntentToConnect(this DeviceState state)
        {
            switch(state)
            {
                case DeviceState.RequestingConnection:
                case DeviceState.Connecting:
                case DeviceState.Connected:
                    return true;
                case DeviceState.Initial:
                case DeviceState.ResumingNormalScanning:
                    return false;
                // Any other value, including an integer cast to the enum, also gives false.
                default:
                    return false;
            }
        }
    }
}
