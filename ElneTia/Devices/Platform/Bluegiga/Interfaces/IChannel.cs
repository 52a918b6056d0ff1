/*
 * A numbered Bluegiga channel that issues connect, RSSI and attribute-write commands, each
 * returning a ushort; writes address an attribute either by handle or by UUID bytes.
 */
namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public interface IChannel
    {
        byte Number { get; }

        ushort InvokeGAPConnectDirectCommand(AbstractBluegigaDevice device);
        ushort InvokeGetRssiCommand();

        ushort InvokeWriteAttributeCommand(ushort atthandle, byte[] data);

        ushort InvokeWriteAttributeCommand(byte[] uuid, byte[] data);
    }
}
