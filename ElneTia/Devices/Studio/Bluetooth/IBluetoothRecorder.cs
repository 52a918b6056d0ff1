/*
 * Records Bluetooth events and advertisement data, on top of device-file recording and log-file
 * management.
 */
using ElneTia.Devices.Studio;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public interface IBluetoothRecorder: IDeviceFileRecorder, ILogFileManager
    {
        void Record(BluetoothRecordedEvent e);
        void Record(BaseAdvertisementData ad);
    }
}
