/*
 * Combines device-file recording and log-file management with Rx and Tx, which take byte arrays.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluegiga
{
    public interface IBluegigaRecorder: IDeviceFileRecorder, ILogFileManager
    {
        void Rx(byte[] content);
        void Tx(byte[] content);
    }
}
