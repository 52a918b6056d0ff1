/*
 * Bluetooth recorder that records nothing: it has no current log and no complete logs, and
 * StartNew and both Record overloads are ignored.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public class NullRecorder : IBluetoothRecorder
    {
        public string CurrentLogFileId => null;

        public LogFileInfo[] GetCompleteLogs()
        {
            return new LogFileInfo[0];
        }

        public void StartNew(string partition = null)
        {
        }

        public void Record(BluetoothRecordedEvent e)
        {
        }

        public void Record(BaseAdvertisementData ad)
        {
        }
    }
}
