/*
 * Payload and retry settings for one control point write; MaxAttempts defaults to 1.
 */
namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public class WriteToCharacteristicRequest
    {
        public byte[] Data { get; set; }

        public ushort TimeoutExtension { get; set; }
        public int MaxAttempts { get; set; } = 1;
    }
}
