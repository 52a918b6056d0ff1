/*
 * Extends the ANT hardware connector so received messages can be injected and sent messages
 * observed.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;

namespace ElneTia.Devices.Recording.Interfaces
{
    public interface IANTHardwareConnectorPlayer : IANTHardwareConnector
    {
        void DoReceivedMessage(ANTMessage message);
        IObservable<ANTMessage> MessageSent { get; }
    }
}
