/*
 * Bluegiga recorder that records nothing, has no current log and reports no complete logs; Rx, Tx
 * and StartNew are ignored.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluegiga
{
    public class NullRecorder : IBluegigaRecorder
    {
        public string CurrentLogFileId => null;

        public LogFileInfo[] GetCompleteLogs()
        {
            return new LogFileInfo[0];
        }

        public void StartNew(string partition = null)
        {
        }

        public void Rx(byte[] content)
        {
        }

        public void Tx(byte[] content)
        {
        }
    }
}
