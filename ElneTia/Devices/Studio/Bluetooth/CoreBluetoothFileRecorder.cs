/*
 * Bluetooth file recorder whose logs are tagged with the CoreBluetooth network type.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public class CoreBluetoothFileRecorder : FileRecorder
    {
        public CoreBluetoothFileRecorder(IFileStore fileStore, IFileLogger logger, IRecordingNotifier notifier) : base(fileStore, logger, NetworkType.CoreBluetooth, notifier)
        {
        }
    }
}
