/*
 * Shared byte values for the standard BLE descriptor writes that enable notifications or
 * indications.
 */
namespace ElneTia.Devices.Platform.Bluegiga
{
    internal static class BluegigaData
    {
        public static readonly byte[] EnableNotificationBytes = new byte[] {0x01, 0x00};
        public static readonly byte[] EnableIndicationBytes = new byte[] {0x02, 0x00};
    }
}
