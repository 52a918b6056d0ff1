/*
 * Stands in for Bluetooth hardware in tests driven over a WebSocket. Commands arrive as JSON
 * through the message handler, are routed by their jestMessageType to the registered fake device
 * they name, and each success is answered with an rpc-response carrying the command's messageId.
 * Devices enter _devices through RegisterDevice, which also forwards writes on their control
 * points back to the test. A pair-fake-device command for an unknown id publishes advertising data
 * on AdvertisingDataReady and then looks the device up again, so pairing completes only if a
 * subscriber registers it during that emission. Every failure goes through ThrowException, which
 * reports the exception to the test before throwing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using System.Reactive.Linq;

namespace ElneTia.Embedded
{
    public class JestTestsBluetoothHardwareConnector : IBluetoothHardwareConnector, IJestTestsHardwareConnector
    {
        /// <summary>
        /// Both the source of incoming test messages and the channel for everything sent back; set
        /// once in the constructor.
        /// </summary>
        private IJestTestsWebSocketMessageHandler _jestWebSocketMessageHandler;

        /// <summary>
        /// Plain Rx subjects: OnNext calls current subscribers synchronously, and a late subscriber
        /// sees nothing emitted before it subscribed.
        /// </summary>
        private readonly ISubject<AdvertisingData> _advertisingDataReady = new Subject<AdvertisingData>();
        private readonly ISubject<AdvertisingData> _advertisingDataLost = new Subject<AdvertisingData>();
        /// <summary>
        /// BehaviorSubject replays its latest value, so each subscriber immediately receives true;
        /// no code here pushes another value.
        /// </summary>
        private readonly ISubject<bool> _isAvailable = new BehaviorSubject<bool>(true);

        public IObservable<AdvertisingData> AdvertisingDataReady => _advertisingDataReady;
        public IObservable<AdvertisingData> AdvertisingDataLost => _advertisingDataLost;
        public IObservable<bool> IsAvailable => _isAvailable;

        /// <summary>
        /// Registered devices keyed by device Id; every id in an incoming payload is looked up
        /// here.
        /// </summary>
        readonly Dictionary<string, AbstractBluetoothDevice> _devices = new Dictionary<string, AbstractBluetoothDevice>();

        public JestTestsBluetoothHardwareConnector(IJestTestsWebSocketMessageHandler jestWebSocketMessageHandler)
        {
            _jestWebSocketMessageHandler = jestWebSocketMessageHandler;
            // From here on every message the handler raises reaches OnReceivedWebSocketMessage,
            // including ones this class cannot parse.
            _jestWebSocketMessageHandler.ReceiveJestWebSocketMessage += OnReceivedWebSocketMessage;
        }

        private void SendToJestTest(JestTestWebSocketMessage message)
        {
            // Overwrites whatever network the caller set, so every outgoing message is tagged ble,
            // matching the filter applied to incoming ones.
            message.network = "ble";
            Console.WriteLine("send message " + JsonConvert.SerializeObject(message));
            _jestWebSocketMessageHandler.SendToJestWebSocketMessage(this, message);
        }

        public void RegisterDevice(AbstractBluetoothDevice device)
        {
            // ThrowException never returns, so a second device with an existing Id never replaces
            // the first.
            if (_devices.ContainsKey(device.Id))
            {
                ThrowException(new Exception("Device with same ID is already registered " + device.Id));
            }
            _devices[device.Id] = device;

            // Only characteristics implementing IControlPoint get a subscription; each write made
            // to one is mirrored to the test as a characteristic-write-notification with the
            // device Id and both UUIDs.
            foreach (var controlPoint in device.AllCharacteristics.OfType<IControlPoint>())
            {
                controlPoint.WriteToCharacteristic.Subscribe(x =>
                {
                    var data = x.Data;
                    // The characteristic UUID is byte-reversed before formatting while the service
                    // UUID is not; OnWriteToCharacteristicCommand applies the same transform when
                    // matching, so notifications and commands name a characteristic identically.
                    SendToJestTest(new JestTestWebSocketMessage
                    {
                        type = "characteristic-write-notification",
                        payload = new WriteToCharacteristicNotificationPayload
                        {
                            deviceId = device.Id,
                            serviceUUID = UuidBytesToString(controlPoint.ServiceUuid),
                            uuid = UuidBytesToString(controlPoint.Uuid.Reverse().ToArray()),
                            value = data
                        }
                    });
                });
            }
        }

        public void ConnectDevice(AbstractBluetoothDevice device)
        {
            // Does not consult _devices; the device is told directly that it connected.
            device.OnDeviceConnected();
        }

        public bool DisconnectDevice(AbstractBluetoothDevice device)
        {
            // Only registered devices are disconnected; an unknown device is logged and reported
            // as false instead of throwing.
            if (_devices.ContainsKey(device.Id))
            {
                device.OnDisconnected();
                return true;
            }

            Console.WriteLine("JestTestsBluetoothHardWareConnector.DisconnectDevice: Device with id " + device.Id + " not found.");
            return false;
        }

        /// <summary>
        /// Nothing to set up; devices appear only through RegisterDevice, and advertising data is
        /// published only by pair-fake-device commands.
        /// </summary>
        public void Initialize()
        {
        }

        public void StartDiscovery()
        {
            //Nothing to do, here
        }

        public void StopDiscovery()
        {
            //Nothing to do, here
        }

        public void OnOpenedDevicePage()
        {
            //Nothing to do, here
        }
        /// <summary>
        /// Parses each message twice: first into the untyped envelope just to read type and
        /// network, then into the generic envelope whose payload binds to the class for that type.
        /// </summary>
        public void OnReceivedWebSocketMessage(object source, String str)
        {
            Console.WriteLine("Received message " + str);
            JestTestWebSocketMessage message;

            try
            {
                // The text null deserializes to a null message, and reading its type then throws
                // inside this try, so it is logged as undeserializable like malformed JSON.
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


            // Messages for any other network are dropped without a response.
            if (message.network != "ble") return;

            // The typed deserializations below run outside the try above, so a payload that does
            // not fit its class throws to the handler's caller with no exception-notification
            // sent.
            switch (message.type)
            {
                case "calibrate-device":
                    OnCalibrateDeviceCommand(JsonConvert.DeserializeObject<JestTestWebSocketMessage<CalibrateDeviceCommandPayload>>(str).payload);
                    break;
                case "disconnect-fake-device":
                    OnDisconnectDeviceCommand(JsonConvert.DeserializeObject<JestTestWebSocketMessage<DisconnectFakeDeviceCommandPayload>>(str).payload);
                    break;
                case "pair-fake-device":
                    OnPairDeviceCommand(JsonConvert.DeserializeObject<JestTestWebSocketMessage<PairFakeDeviceCommandPayload>>(str).payload);
                    break;
                case "update-characteristic-from-device":
                    OnWriteToCharacteristicCommand(JsonConvert.DeserializeObject<JestTestWebSocketMessage<WriteToCharacteristicCommandPayload>>(str).payload);
                    break;
                case "set-target-tilt":
                    OnSetTargetTiltCommand(JsonConvert.DeserializeObject<JestTestWebSocketMessage<SetTargetTiltCommandPayload>>(str).payload);
                    break;
                case "set-trainer-mode":
                    OnSetTrainerModeCommand(JsonConvert.DeserializeObject<JestTestWebSocketMessage<SetTrainerModeCommandPayload>>(str).payload);
                    break;
                case "set-wheel-circumference":
                    OnSetWheelCircumferenceCommand(JsonConvert.DeserializeObject<JestTestWebSocketMessage<SetWheelCircumferenceCommandPayload>>(str).payload);
                    break;
                // An unknown type is reported to the test and thrown, unlike a null type, which is
                // only logged.
                default:
                    ThrowException(new Exception("Unhandled message type " + message.type));
                    break;
            }
        }

        private void OnCalibrateDeviceCommand(CalibrateDeviceCommandPayload payload)
        {
            // A missing Id and a device lacking the needed interface are both reported through
            // ThrowException; the tilt, trainer-mode and wheel-circumference handlers follow the
            // same lookup-then-type-check pattern.
            if (_devices.TryGetValue(payload.deviceId, out var abstractBluetoothDevice))
            {
                if (abstractBluetoothDevice is ICalibratable calibratableDevice)
                {
                    calibratableDevice.Calibrate();
                    RespondToRpc(payload.messageId, true);
                }
                else
                {
                    ThrowException(new Exception(string.Format("Couldn't calibrate device. Device with ID is not calibratable: {0} {1}", payload.deviceId, abstractBluetoothDevice.GetType())));
                }
            }
            else
            {
                ThrowException(new Exception("Couldn't calibrate device. Device with ID not found: " + payload.deviceId));
            }
        }

        private void OnDisconnectDeviceCommand(DisconnectFakeDeviceCommandPayload payload)
        {
            Console.WriteLine("OnDisconnectDeviceCommand");
            //See if the device is already discovered
            Console.WriteLine("checking for device");
            // The device is found by its advertised id; an unknown id is only logged, so the test
            // gets neither a response nor an exception.
            if (_devices.TryGetValue(payload.device.advertisingData.id, out var bluetoothDevice))
            {
                Console.WriteLine("found device");
                bluetoothDevice.Disconnect();
                RespondToRpc(payload.messageId, true);
            }
            else
            {
                Console.WriteLine("not found");
            }
        }

        private void OnSetTargetTiltCommand(SetTargetTiltCommandPayload payload)
        {
            Console.WriteLine("OnSetTargetTiltCommand");
            if (_devices.TryGetValue(payload.deviceId, out var abstractBluetoothDevice))
            {
                if (abstractBluetoothDevice is ITiltDevice tiltDevice)
                {
                    tiltDevice.SetTargetTilt(payload.tilt);
                    RespondToRpc(payload.messageId, true);
                }
                else
                {
                    ThrowException(new Exception(string.Format("Couldn't set target tilt. Device with ID is not a tilt device: {0} {1}", payload.deviceId, abstractBluetoothDevice.GetType())));
                }
            }
            else
            {
                ThrowException(new Exception("Couldn't set target tilt. Device with ID not found: " + payload.deviceId));
            }
        }

        private void OnSetTrainerModeCommand(SetTrainerModeCommandPayload payload)
        {
            Console.WriteLine("OnSetTrainerModeCommand");
            if (_devices.TryGetValue(payload.deviceId, out var abstractBluetoothDevice))
            {
                if (abstractBluetoothDevice is ITrainerDevice trainerDevice)
                {
                    // Only the field for the chosen mode is checked and used: watts for erg, scale
                    // for resistance, standardLevel for standard.
                    switch (payload.mode)
                    {
                        case "erg":
                            // Inclusive range 0 to 65535 keeps the ushort cast below from
                            // wrapping; 70000 would otherwise become 4464.
                            if (payload.watts < 0 || payload.watts > ushort.MaxValue)
                            {
                                ThrowException(new ArgumentException(string.Format("watts is outside the range of ushort: {0}", payload.watts)));
                            }
                            trainerDevice.SetErgMode(new ErgMode((ushort)payload.watts));
                            break;
                        case "resistance":
                            // Inclusive bounds: 0 and 1 are accepted, while 1.5 or -0.1 are
                            // rejected.
                            if (payload.scale < 0 || payload.scale > 1)
                            {
                                ThrowException(new ArgumentException("scale is outside the range [0, 1]: " + payload.scale));
                            }
                            trainerDevice.SetResistanceMode(new ResistanceMode(payload.scale));
                            break;
                        case "standard":
                            // The enum's underlying value must lie in 0 to 9 inclusive.
                            if ((int)payload.standardLevel < 0 || (int)payload.standardLevel > 9)
                            {
                                ThrowException(new ArgumentException("standardLevel is outside the range of the StandardLevel enum: " + payload.standardLevel));
                            }
                            trainerDevice.SetStandardMode(new StandardMode((StandardLevel)payload.standardLevel));
                            break;
                        default:
                            ThrowException(new NotImplementedException("Set mode is not implemented: " + payload.mode));
                            // Never reached after ThrowException, but the switch section needs an
                            // ending, and an unknown mode must not get an rpc-response.
                            return;
                    }
                    // Reached only after one of the three modes was applied.
                    RespondToRpc(payload.messageId, true);
                }
                else
                {
                    ThrowException(new Exception(string.Format("Couldn't set trainer mode. Device with ID is not a trainer: {0} {1}", payload.deviceId, abstractBluetoothDevice.GetType())));
                }
            }
            else
            {
                ThrowException(new Exception("Couldn't set trainer mode. Device with ID not found: " + payload.deviceId));
            }
        }

        private void OnSetWheelCircumferenceCommand(SetWheelCircumferenceCommandPayload payload)
        {
            if (_devices.TryGetValue(payload.deviceId, out var abstractBluetoothDevice))
            {
                if (abstractBluetoothDevice is IRequiresWheelCircumference circumferenceRequiringDevice)
                {
                    circumferenceRequiringDevice.SetWheelCircumference(payload.wheelCircumference);
                    RespondToRpc(payload.messageId, true);
                }
                else
                {
                    ThrowException(new Exception(string.Format("Couldn't set wheel circumference. Device with ID does not require wheel circumference: {0} {1}", payload.deviceId, abstractBluetoothDevice.GetType())));
                }
            }
            else
            {
                ThrowException(new Exception("Couldn't set wheel circumference. Device with ID not found: " + payload.deviceId));
            }
        }

        private void OnPairDeviceCommand(PairFakeDeviceCommandPayload payload)
        {
            Console.WriteLine("OnPairDeviceCommand");
            //See if the device is already discovered
            Console.WriteLine("checking for device");
            // A device already registered under the advertised id is connected straight away.
            if (_devices.TryGetValue(payload.device.advertisingData.id, out var bluetoothDevice))
            {
                Console.WriteLine("found device");
                bluetoothDevice.Connect();
                RespondToRpc(payload.messageId, true);
            }
            else
            {
                // Otherwise the test's minimal data is turned into a full AdvertisingData marked
                // as having reached its packet threshold, with each service string converted to
                // bytes; a service that is not 32 hex digits makes UuidStringToBytes throw before
                // anything is published.
                Console.WriteLine("emitting advertisingdata");
                //We created a dummy advertisingData
                var advertisingData = new AdvertisingData(payload.device.advertisingData.id, null, 0)
                {
                    Name = payload.device.advertisingData.name,
                    Rssi = payload.device.advertisingData.rssi,
                    ReachedPacketThreshold = true
                };

                foreach (var service in payload.device.advertisingData.services)
                {
                    advertisingData.AddService(UuidStringToBytes(service));
                }

                // OnNext runs subscribers synchronously, so if one of them registers the device in
                // response, the second lookup below finds it.
                _advertisingDataReady.OnNext(advertisingData);


                if (_devices.TryGetValue(payload.device.advertisingData.id, out bluetoothDevice))
                {
                    Console.WriteLine("found");
                    bluetoothDevice.Connect();
                    RespondToRpc(payload.messageId, true);
                }
                else
                {
                    // If no subscriber registered it, the failure is only logged and no response
                    // is sent.
                    Console.WriteLine("not found");
                }

            }
        }


        /// <summary>
        /// Every call in this class passes true; failures reach the test as exception-notification
        /// messages from ThrowException instead.
        /// </summary>
        private void RespondToRpc(int messageId, bool success)
        {
            // The payload is an anonymous object, serialized with messageId and success as its
            // keys.
            SendToJestTest(new JestTestWebSocketMessage
            {
                type = "rpc-response",
                payload = new
                {
                    messageId = messageId,
                    success = success
                }
            });
        }


        private void OnWriteToCharacteristicCommand(WriteToCharacteristicCommandPayload writeData)
        {
            Console.WriteLine("OnWriteToCharacteristicCommand");
            if (_devices.TryGetValue(writeData.deviceId, out var bluetoothDevice))
            {
                // Compares formatted strings exactly, so the command's serviceUUID and uuid must
                // use the lowercase dashed form that UuidBytesToString produces; the first match
                // wins.
                var characteristic = bluetoothDevice.AllCharacteristics.FirstOrDefault(x =>
                    UuidBytesToString(x.ServiceUuid) == writeData.serviceUUID &&
                    UuidBytesToString(x.Uuid.Reverse().ToArray()) == writeData.uuid);

                if (characteristic != null)
                {
                    // Feeds the bytes to the characteristic as if the device had sent them, then
                    // confirms to the test.
                    characteristic.HandleAttributeReceived(new Devices.Platform.Bluetooth.Interfaces.Attribute(writeData.value));
                    RespondToRpc(writeData.messageId, true);
                }
                else
                {
                    ThrowException(new Exception("Could not write characteristic. No characteristic matches service " + writeData.serviceUUID +
                        " characteristic " + writeData.uuid + " on device " + writeData.deviceId));
                }
            }
            else
            {
                ThrowException(new Exception("Could not write characteristic. No device matches deviceId " + writeData.deviceId));
            }

        }

        /// <summary>
        /// The notification goes out before the throw, so the test sees the failure even though the
        /// exception unwinds to whoever raised the incoming message; code after each call, such as
        /// the assignment in RegisterDevice, depends on this method never returning.
        /// </summary>
        private void ThrowException(Exception exception)
        {
            SendToJestTest(new JestTestWebSocketMessage
            {
                type = "exception-notification",
                payload = new
                {
                    message = exception.ToString()
                }
            });

            throw exception;
        }

        /// <summary>
        /// Formats a 2-, 4- or 16-byte UUID as lowercase hex, padding the short forms with the
        /// Bluetooth base UUID; bytes are written in array order, so {0x12, 0x34} gives
        /// 00001234-0000-1000-8000-00805f9b34fb.
        /// </summary>
        private string UuidBytesToString(byte[] uuid)
        {
            string ret;

            if (uuid.Length == 2)
            {
                // 16 bit service UUID, convert to canonical form
                //0000XXXX-0000-1000-8000-00805F9B34FB
                //where XXXX is the placeholder for the standard 16 bit UUID
                ret = "0000" + BitConverter.ToString(uuid).Replace("-", string.Empty) + "-0000-1000-8000-00805F9B34FB";
            } else if (uuid.Length == 4)
            {
                // 32 bit service uuid, convert to canonical form
                //XXXXXXXX-0000-1000-8000-00805F9B34FB
                ret = BitConverter.ToString(uuid).Replace("-", string.Empty) + "-0000-1000-8000-00805F9B34FB";
            }
            else if (uuid.Length == 16)
            {
                // Starts as 32 hex digits with no separators; dashes are inserted from the highest
                // offset down so earlier insertions do not shift later offsets, giving groups of
                // 8, 4, 4, 4 and 12.
                var sb = new StringBuilder(BitConverter.ToString(uuid).Replace("-", string.Empty));
                sb.Insert(20, "-");
                sb.Insert(16, "-");
                sb.Insert(12, "-");
                sb.Insert(8, "-");
                ret = sb.ToString();
            }
            else
            {
                ThrowException(new ArgumentException("UUID does not look like a Bluetooth UUID: " + uuid));
                // Never runs since ThrowException throws, but without it ret would not be
                // definitely assigned at the return.
                throw new Exception();
            }

            return ret.ToLower();
        }
        /// <summary>
        /// Parses a UUID string, with or without dashes, into 16 bytes in string order; anything
        /// but 32 characters after removing dashes is rejected, and a non-hex pair makes byte.Parse
        /// throw a FormatException.
        /// </summary>
        private byte[] UuidStringToBytes(string uuid)
        {
            var final = uuid.Replace("-", "");
            if(final.Length != 2 * 16)
            {
                ThrowException(new ArgumentException($"Expected UUID length of {2 * 16} but got {final.Length}"));
            }
            var bytesAsStrings = new string[final.Length / 2];
            for (var i = 0;i<bytesAsStrings.Length;i++)
            {
                bytesAsStrings[i] = final.Substring(i * 2, 2);
            }
            var arbitraryBytes = Array.ConvertAll(bytesAsStrings, s => byte.Parse(s, NumberStyles.HexNumber));

            //Assume it is a 16 byte UUID, if we can compress into a 2 byte UUID, do that instead
            if(arbitraryBytes[0] + arbitraryBytes[1] == 0)
            {
                // Bytes are never negative, so the sum is zero only when both leading bytes are
                // zero; then bytes 2 and 3 form a 16-bit UUID, so
                // 00001234-0000-1000-8000-00805f9b34fb gives {0x12, 0x34}, the inverse of the
                // 2-byte case in UuidBytesToString.
                return new byte[] { arbitraryBytes[2], arbitraryBytes[3] };
            }

            // Any other UUID keeps all 16 bytes.
            return arbitraryBytes;
        }
    }
}
