/*
 * An open dongle link that sends and receives raw byte buffers and can be closed.
 */
using System;

namespace ElneTia.Devices.HAL.Bluegiga.Interfaces
{
    public interface IBluegigaDongleConnection
    {
        IObservable<byte[]> ReceivedMessage { get;}
        void SendMessage(byte[] buffer);
        void Close();
    }
}
