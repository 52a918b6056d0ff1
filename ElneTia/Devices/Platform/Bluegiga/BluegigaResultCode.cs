/*
 * Named ushort result codes for Bluegiga operations: zero is success, and the others mark a
 * timeout or a connection that timed out or failed.
 */
namespace ElneTia.Devices.Platform.Bluegiga
{
    public static class BluegigaResultCode
    {
        public const ushort Success = 0;
        public const ushort Timeout = 389;
        public const ushort ConnectionTimeout = 520; // https://www.silabs.com/wireless/bluetooth/bluegiga-low-energy-legacy-modules/api-v2.1-application-events
        public const ushort ConnectionFailedToBeEstablished = 574;
    }
}
