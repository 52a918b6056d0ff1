/*
 * Extends the Bluegiga hardware connector so raw received bytes can be injected and sent bytes
 * observed.
 */
using System;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;

namespace ElneTia.Devices.Recording.Interfaces
{
    public interface IBluegigaHardwareConnectorPlayer : IBluegigaHardwareConnector
    {
        void DoReceivedMessage(byte[] message);
        IObservable<byte[]> MessageSent { get; }
    }
}
