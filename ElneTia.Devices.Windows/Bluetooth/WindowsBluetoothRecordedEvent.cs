/*
 * Adds the Windows GATT communication status and optional protocol error to the shared recorded
 * Bluetooth event.
 */
using ElneTia.Devices.Studio.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public class WindowsBluetoothRecordedEvent : BluetoothRecordedEvent
    {
        //Windows Specific
        public GattCommunicationStatus GattCommunicationStatus { get; set; }

        public byte? ProtocolError { get; set; }
    }
}
