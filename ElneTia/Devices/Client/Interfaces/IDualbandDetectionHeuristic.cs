/*
 * Rule deciding whether an ANT device and a Bluetooth device match; both detectors above implement
 * it.
 */
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDualbandDetectionHeuristic
    {
        bool AreDevicesMatched(AbstractAntDevice antDevice, AbstractBluetoothDevice bluetoothDevice);
    }
}
