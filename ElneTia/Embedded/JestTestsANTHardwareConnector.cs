/*
 * Bridges an ANT USB stick and a Jest test harness that talks over a WebSocket message handler.
 * Once Initialize starts it, a half-second status timer keeps trying to open a stick with more
 * than four channels. On success it routes device and channel responses into the ReceivedMessage
 * stream and raises IsAvailable, and a lost-connection serial error tears this down so a later
 * tick retries. Incoming WebSocket text is parsed, filtered to the "ant" network and dispatched by
 * its type. Command handlers answer with rpc-response messages, while failures go out as
 * exception-notification messages and are then thrown. SendMessage and SendBurstMessage echo each
 * outgoing message to the harness before writing it to the stick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using ANT_Managed_Library;
using Newtonsoft.Json;
using Timer = ElneTia.Devices.Timer;
using ElneTia.Extensions;
using ElneTia.Devices;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Studio.Ant;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Embedded
{
    public partial class JestTestsANTHardwareConnector: IANTHardwareConnector, IJestTestsHardwareConnector
    {
        private readonly IDeviceScheduler _deviceScheduler;

        private readonly IList<ANT_Channel> _channels = new List<ANT_Channel>();
        private readonly ISubject<ANTMessage> _receivedMessage = new Subject<ANTMessage>();
        /// <summary>
        /// A BehaviorSubject starting at false, so a new subscriber gets the current availability
        /// at once, even before any stick is found.
        /// </summary>
        private readonly ISubject<bool> _isAvailable = new BehaviorSubject<bool>(false);

        private ANT_Device _antDevice;
        private readonly Timer _statusTimer;
        private readonly IRecorder _recorder;

        /// <summary>
        /// Keyed by the discovered device's full Id; pairing fills it and calibration looks devices
        /// up in it.
        /// </summary>
        private readonly Dictionary<string, AbstractAntDevice> _devices = new Dictionary<string, AbstractAntDevice>();
        /// <summary>
        /// A plain Subject, so only subscribers present at emission time see the legacy flag;
        /// nothing is replayed.
        /// </summary>
        private readonly ISubject<bool> _legacyAntDeviceConnected = new Subject<bool>();
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private IJestTestsWebSocketMessageHandler _jestWebSocketMessageHandler;
        
        public JestTestsANTHardwareConnector(IDeviceScheduler deviceScheduler, IRecorder recorder, IDeviceDiscoveryTracking deviceDiscoveryTracking, IJestTestsWebSocketMessageHandler jestWebSocketMessageHandler)
        {
            _deviceScheduler = deviceScheduler;
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _recorder = recorder;

            // The first tick comes with no delay and later ticks follow every 0.5 s, all on the
            // event-loop scheduler, so CheckStatus calls never overlap with each other.
            _statusTimer = new Timer(deviceScheduler.GetEventLoopScheduler(), state => CheckStatus(), TimeSpan.FromMilliseconds(0), TimeSpan.FromSeconds(0.5));
            _jestWebSocketMessageHandler = jestWebSocketMessageHandler;
            _jestWebSocketMessageHandler.ReceiveJestWebSocketMessage += OnReceivedWebSocketMessage;
        }

        private void SendToJestTest(JestTestWebSocketMessage message)
        {
            // This mutates the caller's message, so every envelope sent to the harness is tagged
            // as ANT traffic whatever network the caller set.
            message.network = "ant";
            Console.WriteLine("send message " + Newtonsoft.Json.JsonConvert.SerializeObject(message));
            _jestWebSocketMessageHandler.SendToJestWebSocketMessage(this, message);
        }

        public void Dispose()
        {
            _statusTimer?.Dispose();
            _antDevice?.Dispose();
        }

        public void Initialize()
        {
            _statusTimer.Start();
        }

        public void OnReceivedWebSocketMessage(object source, string str)
        {
            Console.WriteLine("Received message " + str);
            JestTestWebSocketMessage message;
            
            // Malformed JSON or a missing type is only logged and dropped, unlike an unknown type,
            // which is reported and thrown below.
            try
            {
                message = JsonConvert.DeserializeObject<JestTestWebSocketMessage>(str);
                if (message.type == null)
                {
                    Console.WriteLine("Deserialized string, but type was null " + str);
                    return;   
                }
            }
            catch
            {
                Console.WriteLine("Could not deserialize " + str);
                return;
            }

            // Messages for any other network are ignored without a reply.
            if (message.network != "ant")
            {
                return;
            }
            
            // The first parse only reads the envelope fields. Each case therefore parses the raw
            // string again into the generic envelope, using the payload class that matches its
            // type. For example, {"type":"pair-fake-device","network":"ant","payload":{...}} ends
            // in OnPairDeviceCommand with a PairFakeAntDeviceCommandPayload.
            switch (message.type)
            {
                case "calibrate-device":
                    OnCalibrateDeviceCommand((JsonConvert.DeserializeObject<JestTestWebSocketMessage<CalibrateDeviceCommandPayload>>(str)).payload);
                    break;
                case "disconnect-fake-device":
                    OnDisconnectDeviceCommand((JsonConvert.DeserializeObject<JestTestWebSocketMessage<DisconnectFakeDeviceCommandPayload>>(str)).payload);
                    break;
                case "pair-fake-device":
                    OnPairDeviceCommand((JsonConvert.DeserializeObject<JestTestWebSocketMessage<PairFakeAntDeviceCommandPayload>>(str)).payload);
                    break;
                case "receive-message":
                    OnReceivedMessage((JsonConvert.DeserializeObject<JestTestWebSocketMessage<ReceivedAntMessagePayload>>(str)).payload);
                    break;
                case "set-trainer-mode":
                    OnSetTrainerModeCommand((JsonConvert.DeserializeObject<JestTestWebSocketMessage<SetTrainerModeCommandPayload>>(str)).payload);
                    break;
                case "set-wheel-circumference":
                    OnSetWheelCircumferenceCommand((JsonConvert.DeserializeObject<JestTestWebSocketMessage<SetWheelCircumferenceCommandPayload>>(str)).payload);
                    break;
                default:
                    // The harness is notified first, then the exception escapes this event handler
                    // into whatever raised ReceiveJestWebSocketMessage.
                    ThrowException(new Exception("Unhandled message type " + message.type));
                    break;
            }

        }

        private void OnCalibrateDeviceCommand(CalibrateDeviceCommandPayload payload)
        {
            // Only devices paired earlier through pair-fake-device on this connector can be found
            // here.
            if (!_devices.TryGetValue(payload.deviceId, out AbstractAntDevice value))
            {
                ThrowException(new Exception("Couldn't calibrate device. Device with ID not found: " + payload.deviceId));
                return;
            }

            if (!(value is ICalibratable calibratable))
            {
                ThrowException(new Exception($"Couldn't calibrate device. Device with ID is not calibratable: {payload.deviceId} {value.GetType()}"));
                return;
            }

            calibratable.Calibrate();
            // Success is reported only after Calibrate returns; if it throws, no RPC response is
            // sent.
            RespondToRpc(payload.messageId, true);
        }

        private void OnReceivedMessage(ReceivedAntMessagePayload payload)
        {
            // Injected data joins the same stream as real stick responses, so consumers handle it
            // identically. The byte casts keep only the low 8 bits, so an id of 334 becomes 78,
            // and a 300-byte profile gets Size 44.
            _receivedMessage.OnNext(new ANTMessage
            {
                Id = (byte) payload.device.profileData.id,
                Size = (byte) payload.device.profileData.profile.Length,
                Data = payload.device.profileData.profile
            });
        }

        private void OnPairDeviceCommand(PairFakeAntDeviceCommandPayload payload)
        {
            // Matching is by substring and the first hit wins, so a requested id "12" also matches
            // a discovered Id "A12B". Enumeration order therefore decides between several
            // candidates.
            var device = _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault(x => x.Id.Contains(payload.device.id));
            if (device == null)
            {
                // ThrowException always throws, so Connect below is never reached with a null
                // device.
                ThrowException(new Exception("Could not find discovered device"));
            }

            device.Connect();
            // The device is stored under the discovered full Id, not the requested substring.
            // Later calibrate commands must therefore use that full Id.
            _devices[device.Id] = (AbstractAntDevice) device;

            RespondToRpc(payload.messageId, true);
        }

        /// <summary>
        /// The payload is an anonymous object that Json.NET serializes as
        /// {"messageId":n,"success":b}.
        /// </summary>
        private void RespondToRpc(int messageId, bool success)
        {
            this.SendToJestTest(new JestTestWebSocketMessage
            {
                type = "rpc-response",
                payload = new
                {
                    messageId = messageId,
                    success = success
                }
            });
        }

        /// <summary>
        /// ToString includes the exception type, message and any stack trace, so the harness sees
        /// the full text. The rethrow means no caller continues past this call.
        /// </summary>
        private void ThrowException(Exception exception)
        {
            this.SendToJestTest(new JestTestWebSocketMessage
            {
                type = "exception-notification",
                payload = new
                {
                    exceptionMessage = exception.ToString()
                }
            });
            throw exception;
        }

        public bool SendMessage(ANTMessage message)
        {
            // With no stick open, the call returns false and nothing is echoed to the harness.
            if (_antDevice == null)
            {
                return false;
            }
            // deviceId carries the ANT message Id as a decimal string, so Id 0x4E is sent as "78".
            // The two uuid fields stay null for ANT traffic.
            this.SendToJestTest(new JestTestWebSocketMessage
            {
                type = "ant-message",
                payload = new WriteToCharacteristicNotificationPayload
                {
                    deviceId = message.Id.ToString(),
                    serviceUUID = null,
                    uuid = null,
                    value = (byte[]) message.Data
                }
            }); 
            // The echo has already been sent, so the harness sees the message even when this write
            // fails.
            return _antDevice.writeRawMessageToDevice(message.Id, message.Data);
        }

        public bool SendBurstMessage(ANTBurstMessage message)
        {
            if (_antDevice == null)
            {
                return false;
            }
            this.SendToJestTest(new JestTestWebSocketMessage
            {
                type = "ant-burst-message",
                payload = new WriteToCharacteristicNotificationPayload
                {
                    deviceId = ((ANTMessage)message).Id.ToString(),
                    serviceUUID = null,
                    uuid = null,
                    value = (byte[]) ((ANTMessage)message).Data
                }
            });
            // Only the library's Pass code counts as success; every other return code maps to
            // false.
            return _antDevice.getChannel(message.Channel).sendBurstTransfer(((ANTMessage)message).Data) == ANT_ReferenceLibrary.MessagingReturnCode.Pass;
        }

        public bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId)
        {
            if (_antDevice == null)
            {
                return false;
            }
            // Unlike the other two send methods, broadcasts are not echoed to the harness.
            return _antDevice.getChannel(channel).sendExtBroadcastData(channelId.DeviceNumber, channelId.DeviceTypeId, channelId.TransmissionTypeId, message);
        }

        /// <summary>
        /// Counts the channels registered by the current device; it is 0 while no stick is open or
        /// after a connection loss.
        /// </summary>
        public ushort ChannelCount => (ushort) _channels.Count;
        public IObservable<bool> IsAvailable => _isAvailable;

        public IObservable<ANTMessage> ReceivedMessage => _receivedMessage;

        public IObservable<bool> LegacyAntDeviceConnected => _legacyAntDeviceConnected;
        /// <summary>
        /// Each call builds fresh handler instances, so callers never share handler state.
        /// </summary>
        public IList<IAntHandler> GetSupportedAntHandlers() => new List<IAntHandler>
        {
            new PowerBeamHandler(),
            new HeartRateHandler(),
            new FecHandler(),
            new CadenceHandler(),
            new SpeedHandler(),
            new SpeedCadenceHandler(),
            new BikePowerHandler(),
            new CapabilitiesHandler(),
            new ChannelStatusHandler()
        };

        /// <summary>
        /// Once a device is open each tick does nothing, until SerialError clears the field.
        /// </summary>
        private void CheckStatus()
        {
            if (_antDevice == null)
            {
                CreateAntDevice();
            }
        }

        private void CreateAntDevice()
        {
            try
            {
                // With no USB stick attached, the method returns quietly and the next tick tries
                // again.
                if (ANT_Common.getNumDetectedUSBDevices() <= 0U)
                {
                    return;
                }

                _antDevice = new ANT_Device();
                // Sticks with four or fewer channels are released at once. While such a stick
                // stays plugged in, each half-second tick reopens it and emits true again.
                if (_antDevice.getNumChannels() <= 4)
                {
                    _legacyAntDeviceConnected.OnNext(true);
                    _antDevice.Dispose();
                    _antDevice = null;
                    return;
                }

                _legacyAntDeviceConnected.OnNext(false);
                _antDevice.configureAdvancedBurstSplitting(true);

                _antDevice.deviceResponse += DeviceResponseHandler;
                _antDevice.serialError += SerialError;

                // Each channel's responses go to the same handler as device-level responses, so
                // ReceivedMessage merges both sources.
                for (var i = 0; i < _antDevice.getNumChannels(); i++)
                {
                    var channel = _antDevice.getChannel(i);
                    _channels.Add(channel);
                    channel.channelResponse += DeviceResponseHandler;
                }

                // Availability is raised only after every channel is registered and wired.
                _isAvailable.OnNext(true);
            }
            catch
            {
                // A half-made device is let go, so the next status poll tries again.
                var failedDevice = _antDevice;
                _antDevice = null;
                _channels.ForEach(channel => channel.channelResponse -= DeviceResponseHandler);
                _channels.Clear();
                if (failedDevice != null)
                {
                    failedDevice.deviceResponse -= DeviceResponseHandler;
                    failedDevice.serialError -= SerialError;
                    failedDevice.Dispose();
                }
            }
        }

        /// <summary>
        /// Size is the content length cast to byte, keeping the same low-8-bit rule as injected
        /// messages.
        /// </summary>
        private void DeviceResponseHandler(ANT_Response response)
        {
            _receivedMessage.OnNext(new ANTMessage {
                Id = response.responseID,
                Size = (byte)response.messageContents.Length,
                Data = response.messageContents
            });
        }

        private void SerialError(ANT_Device antDevice, ANT_Device.serialErrorCode error,  bool isCritical)
        {
            TrackingLastFileLogger.Log($"Observed serial port event {error}, isCritical:{isCritical}.", nameof(JestTestsANTHardwareConnector));
            // Every serial event is logged, but only a lost connection tears the device down.
            if (error != ANT_Device.serialErrorCode.DeviceConnectionLost)
            {
                return;
            }

            var antdeviceToDispose = _antDevice;
            // Clearing the field first lets the next status tick create a new device.
            _antDevice = null;

            if (antdeviceToDispose != null)
            {
                antdeviceToDispose.deviceResponse -= DeviceResponseHandler;
                antdeviceToDispose.serialError -= SerialError;
            }
            _isAvailable.OnNext(false);
            _channels.ForEach(channel => channel.channelResponse -= DeviceResponseHandler);
            _channels.Clear();

            if (antdeviceToDispose != null)
            {
                // Disposal runs on the task pool instead of inside this callback, which that same
                // device raised.
                _deviceScheduler.GetTaskPoolScheduler().Schedule(string.Empty, (_, _) =>
                {
                    antdeviceToDispose.Dispose();
                    return System.Reactive.Disposables.Disposable.Empty;
                });
            }
        }
    }
}
