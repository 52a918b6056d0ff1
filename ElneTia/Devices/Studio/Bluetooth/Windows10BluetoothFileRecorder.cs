/*
 * Bluetooth file recorder whose logs are tagged with the Windows10 network type.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public class Windows10BluetoothFileRecorder : FileRecorder
    {
        public Windows10BluetoothFileRecorder(IFileStore fileStore, IFileLogger logger, IRecordingNotifier notifier) : base(fileStore, logger, NetworkType.Windows10, notifier)
        {
        }
    }
}
