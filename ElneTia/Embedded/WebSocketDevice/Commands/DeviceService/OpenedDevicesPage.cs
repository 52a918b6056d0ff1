/*
 * Socket command with no payload that passes the notice that the devices page was opened to the
 * Bluetooth hardware connector.
 */
using ElneTia.Devices.HAL.Bluetooth.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class OpenedDevicesPage : ISocketCommand
    {
        private readonly IBluetoothHardwareConnector _bluetoothHardwareConnector;

        public OpenedDevicesPage(IBluetoothHardwareConnector bluetoothHardwareConnector)
        {
            _bluetoothHardwareConnector = bluetoothHardwareConnector;
        }

        public void Execute(WebSocketSession session)
        {
            _bluetoothHardwareConnector.OnOpenedDevicePage();
        }
    }
}
