/*
 * Disposable adapter contract through which Bluegiga devices are connected and later disconnected.
 */
using System;

namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public interface IBluegigaAdapter : IDisposable
    {
        void ConnectDevice(AbstractBluegigaDevice device);
        void DisconnectDevice(AbstractBluegigaDevice device);
    }
}
