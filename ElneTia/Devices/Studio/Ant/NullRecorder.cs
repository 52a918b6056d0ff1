/*
 * ANT recorder that records nothing: it has no current log id and an empty list of complete logs,
 * and it ignores every StartNew and message call, so callers need no null checks.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Ant
{
    public class NullRecorder : IRecorder
    {
        public string CurrentLogFileId => null;

        public LogFileInfo[] GetCompleteLogs()
        {
            return new LogFileInfo[0];
        }

        public void StartNew(string partition = null)
        {
        }

        public void Rx(byte id, byte[] content)
        {
        }

        public void Tx(byte id, byte[] content)
        {
        }

        public void TxBroadcast(byte channel, byte[] content)
        {
        }

        public void TxBurst(byte channel, byte[] content)
        {
        }
    }
}
