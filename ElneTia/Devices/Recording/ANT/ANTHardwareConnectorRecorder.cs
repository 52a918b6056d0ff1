/*
 * Wraps a real ANT connector so that live traffic is recorded for later replay. Every member
 * except ReceivedMessage is forwarded unchanged to the wrapped connector. Received messages go out
 * through the wrapper's own subject and are then handed to the recorder as commands. Sent messages
 * are passed through but never recorded.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Recording.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Recording.ANT
{
    public class ANTHardwareConnectorRecorder : IANTHardwareConnector
    {
        private readonly IANTHardwareConnector _antHardwareConnector;
        private readonly IRecorder _recorder;

        private readonly ISubject<ANTMessage> _receivedMessage =
            new Subject<ANTMessage>();

        public ANTHardwareConnectorRecorder(IANTHardwareConnector antHardwareConnector, IRecorder recorder)
        {
            _antHardwareConnector = antHardwareConnector;
            _recorder = recorder;

            // Subscribing here means recording starts as soon as the wrapper exists, before
            // Initialize is called.
            _antHardwareConnector.ReceivedMessage.Subscribe(DoReceivedMessage);
        }

        public ushort ChannelCount => _antHardwareConnector.ChannelCount;

        public System.IObservable<bool> IsAvailable => _antHardwareConnector.IsAvailable;

        public System.IObservable<bool> LegacyAntDeviceConnected => _antHardwareConnector.LegacyAntDeviceConnected;

        public System.IObservable<ANTMessage> ReceivedMessage => _receivedMessage;

        public void Initialize()
        {
            _antHardwareConnector.Initialize();
        }

        public bool SendMessage(ANTMessage message)
        {
            return _antHardwareConnector.SendMessage(message);
        }

        public bool SendBurstMessage(ANTBurstMessage msg)
        {
            return _antHardwareConnector.SendBurstMessage(msg);
        }

        public bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId)
        {
            return _antHardwareConnector.SendBroadcastMessage(message, channel, channelId);
        }

        public IList<IAntHandler> GetSupportedAntHandlers()
        {
            return _antHardwareConnector.GetSupportedAntHandlers();
        }

        private void DoReceivedMessage(ANTMessage message)
        {
            // Listeners get the message first; the recorder sees it second.
            _receivedMessage.OnNext(
                message
            );

            // Burst messages get their own command type; every other ANTMessage falls through to
            // the general received-message command.
            if (message is ANTBurstMessage burstMessage)
            {
                _recorder.Record(
                    new RecordedCommands.ReceivedBurstMessageCommand() {Message = burstMessage}
                );
            }
            else
            {
                _recorder.Record(
                    new RecordedCommands.ReceivedMessageCommand() {Message = message}
                );
            }
        }
    }
}
