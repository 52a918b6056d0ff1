/*
 * Binds one ElneTia characteristic to a Windows GATT characteristic. Value-change events from
 * Windows are recorded, timestamped on LastRecvData and parsed by the ElneTia characteristic.
 * Initialize, called after construction, does a one-time read and then enables indications or
 * notifications, and write requests from a control point are sent to the device. Every
 * transmission and reception goes to the recorder, with recorder failures swallowed, and Dispose
 * only sets a flag that the asynchronous paths check before each GATT operation.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using JetBrains.Annotations;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using static Windows.Devices.Bluetooth.GenericAttributeProfile.GattClientCharacteristicConfigurationDescriptorValue;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public class CharacteristicConnector : IDisposable
    {
        private readonly ulong _bluetoothAddress;
        private readonly LifetimeManager _lifetimeManager;
        private readonly IBluetoothRecorder _recorder;
        /// <summary>
        /// A BehaviorSubject seeded with the construction time, so a new subscriber gets a
        /// timestamp at once; only value-change events update it, not the Initialize read.
        /// </summary>
        private readonly ISubject<DateTime> _lastRecvData;
        private bool _disposed = false;

        public IObservable<DateTime> LastRecvData => _lastRecvData;

        public CharacteristicConnector(ulong bluetoothAddress, ICharacteristic elneTiaCharacteristic,
            GattCharacteristic windowsCharacteristic, IBluetoothRecorder recorder)
        {
            _lifetimeManager = new LifetimeManager();
            _lastRecvData = new BehaviorSubject<DateTime>(DateTime.UtcNow);
            ElneTiaCharacteristic = elneTiaCharacteristic ??
                                        throw new ArgumentNullException(nameof(elneTiaCharacteristic));
            WindowsCharacteristic = windowsCharacteristic ?? throw new ArgumentNullException(nameof(windowsCharacteristic));
            _bluetoothAddress = bluetoothAddress;
            _recorder = recorder ?? throw new ArgumentNullException(nameof(recorder));
            // The handler is attached here, before Initialize writes the descriptor, so values the
            // device sends as soon as indications or notifications are on reach it.
            WindowsCharacteristic.ValueChanged += HandleCharacteristicValueChanged;

            if (ElneTiaCharacteristic is IControlPoint controlPoint)
            {
                // Each request from the control point starts a fire-and-forget write, and the
                // subscription is held by _lifetimeManager.
                controlPoint.WriteToCharacteristic.Subscribe(x => WriteToCharacteristic(x)).RegisterWith(_lifetimeManager);
            }
        }

        [NotNull]
        public ICharacteristic ElneTiaCharacteristic { get; }

        [NotNull]
        public GattCharacteristic WindowsCharacteristic { get; }

        private void HandleCharacteristicValueChanged(object windowsCharacteristic,
            GattValueChangedEventArgs args)
        {
            var bytes = args.CharacteristicValue.ReadBytesFromBuffer();
            // The value is recorded and the timestamp published before parsing, so a value that
            // fails to parse still counts as received data.
            Record(ActionType.Reception, SharedBluetoothActionType.ReceivedCharacteristicValue, bytes);
            _lastRecvData.OnNext(DateTime.UtcNow);

            if (bytes == null)
            {
                return;
            }

            // Parse errors are logged and swallowed so they do not escape into the Windows event.
            try
            {
                ElneTiaCharacteristic.HandleAttributeReceived(new Devices.Platform.Bluetooth.Interfaces.Attribute(bytes));
            }
            catch (Exception ex)
            {
                WriteLog($"Invalid attribute received: {bytes.AsDebugString()}", ex);
            }
        }

        /// <summary>
        /// Steps run in the order read, indicate, notify. The first failing step returns false and
        /// skips the rest, and a disposed connector returns false before its next GATT call.
        /// </summary>
        public async Task<bool> Initialize()
        {
            // Only read once on initialization if this is an IReadCharacteristic.
            if (ElneTiaCharacteristic is IReadCharacteristic)
            {
                if (_disposed) return false;
                Record(ActionType.Transmission, SharedBluetoothActionType.ReadCharacteristicValue);
                var readVal = await WindowsCharacteristic.ReadValueAsync();
                if (readVal.Status != GattCommunicationStatus.Success)
                {
                    WriteLog("Failed to read IReadCharacteristic");
                    RecordRxWithError(ActionType.Reception, SharedBluetoothActionType.ReadCharacteristicValueResult, readVal.Status,
                        readVal.ProtocolError);
                    return false;
                }

                var bytes = readVal.Value.ReadBytesFromBuffer();
                RecordRxWithError(ActionType.Reception, SharedBluetoothActionType.ReadCharacteristicValueResult, readVal.Status,
                    readVal.ProtocolError, bytes);

                if (bytes == null)
                {
                    WriteLog("Null bytes received from IReadCharacteristic");
                    return false;
                }

                try
                {
                    ElneTiaCharacteristic.HandleAttributeReceived(new Devices.Platform.Bluetooth.Interfaces.Attribute(bytes));
                    // Returning here means a successful read skips the indicate and notify steps
                    // even when the characteristic also implements those interfaces; only a parse
                    // exception falls through to them.
                    return true;
                }
                catch (Exception ex)
                {
                    WriteLog($"Invalid attribute received: {bytes.AsDebugString()}", ex);
                }
            }

            if (ElneTiaCharacteristic is INeedsIndications)
            {
                if (_disposed) return false;
                if (!await WriteDescriptor(GattClientCharacteristicConfigurationDescriptorValue.Indicate))
                {
                    return false;
                }
            }

            if (ElneTiaCharacteristic is INeedsNotifications)
            {
                if (_disposed) return false;
                if (!await WriteDescriptor(GattClientCharacteristicConfigurationDescriptorValue.Notify))
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Records the requested descriptor value as a single byte, writes it, then records the
        /// resulting status; this call reports no protocol error, so null is passed.
        /// </summary>
        private async Task<bool> WriteDescriptor(GattClientCharacteristicConfigurationDescriptorValue descriptorValue)
        {
            if (_disposed) return false;
            Record(ActionType.Transmission, SharedBluetoothActionType.SetNotifyOrIndicate, new byte[]{(byte)descriptorValue});
            var result =
                await WindowsCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(descriptorValue);
            RecordRxWithError(ActionType.Reception, SharedBluetoothActionType.SetNotifyOrIndicateResult, result,
                null);
            if (result == GattCommunicationStatus.Success) return true;
            WriteLog("Failed to subscribe to characteristic");
            return false;
        }

        /// <summary>
        /// Being async void, no caller can observe its exceptions, so every failure, including a
        /// failed write status, is caught and logged here.
        /// </summary>
        private async void WriteToCharacteristic(WriteToCharacteristicRequest request)
        {
            var bytes = request.Data;

            try
            {
                if (_disposed) return;
                Record(ActionType.Transmission, SharedBluetoothActionType.WriteWithResponse, bytes);

                var operation = await WindowsCharacteristic.WriteValueAsync(bytes.WriteBytesToBuffer());
                // The reception record repeats the written bytes, which pairs the write result
                // with what was sent.
                RecordRxWithError(ActionType.Reception, SharedBluetoothActionType.WriteResult, operation, null, bytes);

                if (operation != GattCommunicationStatus.Success)
                {
                    WriteLog($"Failure writing '{bytes.AsDebugString()}'");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"Exception writing '{bytes.AsDebugString()}'", ex);
            }
        }

        private void WriteLog(string message, Exception ex = null, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            // Logs only when a last logger instance exists; a null ex prints as nothing after the
            // final dash.
            TrackingLastFileLogger.LastInstance?.WriteLine($"Char Uuid:{WindowsCharacteristic.Uuid} - {message} - {ex}", methodName);
        }

        /// <summary>
        /// Records an outgoing action or an incoming notification. The result is always
        /// NotApplicable because there is no status to report.
        /// </summary>
        private void Record(ActionType at, SharedBluetoothActionType bat, byte[] content = null)
        {
            // DeviceId is the address in decimal, and exceptions from the recorder or from reading
            // the service UUID are swallowed.
            try
            {
                _recorder.Record(new WindowsBluetoothRecordedEvent
                {
                    ActionType = at,
                    BluetoothActionType = bat,
                    DeviceId = _bluetoothAddress.ToString(),
                    ServiceUuid = WindowsCharacteristic.Service.Uuid.ToByteArray(),
                    Content = content,
                    BluetoothActionResult = BluetoothActionResult.NotApplicable
                });
            }
            catch
            {
                //logging shouldn't break the flow
            }
        }

        /// <summary>
        /// Unlike Record, stores the GATT status and protocol error and derives
        /// BluetoothActionResult from the status through ToResult.
        /// </summary>
        private void RecordRxWithError(ActionType at, SharedBluetoothActionType bat,
            GattCommunicationStatus status, byte? protocolError, byte[] content = null)
        {
            try
            {
                _recorder.Record(new WindowsBluetoothRecordedEvent
                {
                    ActionType = at,
                    BluetoothActionType = bat,
                    DeviceId = _bluetoothAddress.ToString(),
                    ServiceUuid = WindowsCharacteristic.Service.Uuid.ToByteArray(),
                    Content = content,
                    ProtocolError = protocolError,
                    GattCommunicationStatus = status,
                    BluetoothActionResult = status.ToResult()
                });
            }
            catch
            {
                //logging shouldn't break the flow
            }
        }

        /// <summary>
        /// Only sets the flag: the ValueChanged handler and control-point subscription stay
        /// attached, and an await already in progress completes before the next check stops the
        /// method.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
        }
    }
}
