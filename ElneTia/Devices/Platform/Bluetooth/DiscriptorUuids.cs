/*
 * Descriptor UUID bytes, here the client characteristic configuration descriptor.
 */
namespace ElneTia.Devices.Platform.Bluetooth
{
    public static class DiscriptorUuids
    {
        public static readonly byte[] ClientCharacteristicConfiguration = {0x02, 0x29};
    }
}
