/*
 * A received characteristic value as raw bytes.
 */
namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public interface IAttribute
    {
        byte[] Value { get; }
    }
}
