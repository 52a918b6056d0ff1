/*
 * Bluegiga hardware entry point that publishes its availability and a stream of usable dongle
 * connections.
 */
using System;

namespace ElneTia.Devices.HAL.Bluegiga.Interfaces
{
    public interface IBluegigaHardwareConnector
    {
        void Initialize();
        IObservable<bool> IsAvailable { get; }
        IObservable<IBluegigaDongleConnection> AvailableDongleConnection { get; }
    }
}
