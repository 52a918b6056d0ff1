/*
 * Low-level ANT hardware access: Initialize, the channel count, availability and legacy-device
 * streams, sending plain, burst and broadcast messages with a bool result for each, a stream of
 * received messages, and a list of supported handlers.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Platform.ANT;

namespace ElneTia.Devices.HAL.ANT.Interfaces
{
    public interface IANTHardwareConnector
    {
        void Initialize();
        ushort ChannelCount { get; }
        IObservable<bool> IsAvailable { get; }
        IObservable<bool> LegacyAntDeviceConnected { get; }
        bool SendMessage(ANTMessage message);
        IObservable<ANTMessage> ReceivedMessage { get;}
        bool SendBurstMessage(ANTBurstMessage msg);
        bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId);
        IList<IAntHandler> GetSupportedAntHandlers();
    }
}
