/*
 * Settable fields of an attribute value: connection, attribute handle, type and raw bytes.
 */
namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public interface IAttributeValueEventArgs
    {
        byte Connection { get; set; }
        ushort AttHandle { get; set; }
        byte Type { get; set; }
        byte[] Value { get; set; }
    }
}
