/*
 * Stands in for ANT hardware while a recording is played back. Nothing reaches a device: every
 * send is pushed onto MessageSent and reports success. Incoming traffic appears on ReceivedMessage
 * only when the player calls DoReceivedMessage. The adapter is reported as available from the
 * start, and Initialize has nothing to set up.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Recording.Interfaces;

namespace ElneTia.Devices.Recording.ANT
{
    public class ANTHardwareConnectorPlayer : IANTHardwareConnectorPlayer
    {
        private readonly ISubject<ANTMessage> _receivedMessage =
            new Subject<ANTMessage>();

        private readonly ISubject<ANTMessage> _sentMessage =
            new Subject<ANTMessage>();

        /// <summary>
        /// As a BehaviorSubject it gives each new subscriber true at once, so consumers treat the
        /// player as an adapter that is present.
        /// </summary>
        private readonly ISubject<bool> _isAvailable =
            new BehaviorSubject<bool>(true);

        /// <summary>
        /// No shown code emits on this subject, so LegacyAntDeviceConnected stays silent.
        /// </summary>
        private readonly ISubject<bool> _legacyAntDeviceConnected =
            new Subject<bool>();

        /// <summary>
        /// A fixed count, since no hardware is asked.
        /// </summary>
        public ushort ChannelCount => 8;

        public IObservable<bool> IsAvailable => _isAvailable;

        public IObservable<bool> LegacyAntDeviceConnected => _legacyAntDeviceConnected;

        public IObservable<ANTMessage> ReceivedMessage => _receivedMessage;

        public bool SendBurstMessage(ANTBurstMessage message)
        {
            _sentMessage.OnNext(message);

            return true;
        }

        public bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId)
        {
            // Wraps the raw payload in an extended broadcast message with a fixed Id and Size, so
            // observers of MessageSent see a full message.
            var antExtBroadcastMessage = new ANTExtBroadcastMessage
            {
                Channel = channel,
                ChannelId = channelId,
                Data = message,
                Id = 0x5D,
                Size = 8
            };

            _sentMessage.OnNext(antExtBroadcastMessage);

            return true;
        }

        public IList<IAntHandler> GetSupportedAntHandlers()
        {
            // Builds a new list of the ten handler instances on each call, so callers never share
            // handler state.
            return new List<IAntHandler>
            {
                new Platform.ANT.Handlers.PowerBeamHandler(),
                new Platform.ANT.Handlers.HeartRateHandler(),
                new Platform.ANT.Handlers.FecHandler(),
                new Platform.ANT.Handlers.KickrHandler(),
                new Platform.ANT.Handlers.CadenceHandler(),
                new Platform.ANT.Handlers.SpeedHandler(),
                new Platform.ANT.Handlers.SpeedCadenceHandler(),
                new Platform.ANT.Handlers.BikePowerHandler(),
                new Platform.ANT.Handlers.CapabilitiesHandler(),
                new Platform.ANT.Handlers.ChannelStatusHandler(),
            };
        }

        public IObservable<ANTMessage> MessageSent => _sentMessage;


        public void Initialize()
        {
        }

        public bool SendMessage(ANTMessage message)
        {
            _sentMessage.OnNext(message);

            return true;
        }

        /// <summary>
        /// Entry point for replay: each message passed here is emitted on ReceivedMessage as if it
        /// came from the adapter.
        /// </summary>
        public void DoReceivedMessage(ANTMessage message)
        {
            _receivedMessage.OnNext(message);
        }
    }
}
