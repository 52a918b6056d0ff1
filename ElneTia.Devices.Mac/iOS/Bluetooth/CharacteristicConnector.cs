/*
 * Connects one CoreBluetooth characteristic of a peripheral to a platform characteristic object.
 * Initialize hooks the peripheral's events and starts the connection: it reads the value, turns on
 * notifications, or reports success at once, depending on the characteristic's interfaces.
 * Incoming values go to HandleAttributeReceived. Control-point writes pass through a locked queue
 * so that only one acknowledged write is in flight at a time. Every matching event refreshes
 * LastRecvData and is recorded. Callers construct the connector, call Initialize once, and call
 * Dispose to unhook the events and subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CoreBluetooth;
using Foundation;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Extensions;

namespace ElneTia.Devices.iOS.Bluetooth
{
    public class CharacteristicConnector : IDisposable
    {
        /// <summary>
        /// Holds the write and poll subscriptions made in Initialize, so Dispose can end them
        /// together.
        /// </summary>
        private readonly LifetimeManager _subscriptions = new LifetimeManager();
        private readonly IScheduler _bluetoothScheduler;
        private readonly ICharacteristic _characteristic;
        private readonly CBCharacteristic _cbCharacteristic;
        private readonly Action _onConnectSuccess;
        private readonly Action _onConnectFailed;
        private readonly IBluetoothRecorder _recorder;
        private readonly CBPeripheral _peripheral;
        /// <summary>
        /// Pending writes in FIFO order. Locking this list also guards _currentWrite and
        /// _attemptsOfCurrentWrite, because the scheduler thread and the CoreBluetooth callbacks
        /// both touch them.
        /// </summary>
        private readonly List<WriteToCharacteristicRequest> _writeQueue = new List<WriteToCharacteristicRequest>();
        /// <summary>
        /// Seeded with the construction time, so a new subscriber gets a timestamp at once, even
        /// before any traffic.
        /// </summary>
        private readonly ISubject<DateTime> _lastRecvData = new BehaviorSubject<DateTime>(DateTime.UtcNow);

        /// <summary>
        /// The acknowledged write waiting for WroteCharacteristicValue; null when nothing is in
        /// flight.
        /// </summary>
        private WriteToCharacteristicRequest _currentWrite;

        /// <summary>
        /// Static, so it applies to every connector; when set, failed writes are retried up to the
        /// request's MaxAttempts.
        /// </summary>
        public static bool RunningInEmbeddedService;
        private int _attemptsOfCurrentWrite;

        public IObservable<DateTime> LastRecvData => _lastRecvData;
        internal bool IsConnected { get; private set; }

        public CharacteristicConnector(IScheduler bluetoothScheduler, CBPeripheral peripheral, ICharacteristic characteristic,
            CBCharacteristic cbCharacteristic, Action onConnectSuccess, Action onConnectFailed, IBluetoothRecorder recorder)
        {
            _bluetoothScheduler = bluetoothScheduler;
            _characteristic = characteristic;
            _peripheral = peripheral;
            _cbCharacteristic = cbCharacteristic;
            _onConnectSuccess = onConnectSuccess;
            _onConnectFailed = onConnectFailed;
            _recorder = recorder;
        }

        /// <summary>
        /// Hooks the events before any ReadValue or SetNotifyValue call, so the reply from that
        /// call can't arrive unhandled.
        /// </summary>
        internal void Initialize()
        {
            _peripheral.UpdatedCharacterteristicValue += UpdatedCharacteristicValue;
            _peripheral.WroteCharacteristicValue += WroteCharacteristicValue;
            _peripheral.UpdatedNotificationState += UpdatedNotificationState;

            // A value already cached on the characteristic is delivered straight away; a bad value
            // is only logged and doesn't stop initialization.
            if (_cbCharacteristic.Value != null)
            {
                try
                {
                    _characteristic.HandleAttributeReceived(new Platform.Bluetooth.Interfaces.Attribute(_cbCharacteristic.Value.ToArray()));
                    _lastRecvData.OnNext(DateTime.UtcNow);
                    Record(ActionType.Reception, SharedBluetoothActionType.ReceivedCharacteristicValue, _cbCharacteristic.Value.ToArray());
                }
                catch (Exception e)
                {
                    LogWithPrefix($"received invalid attribute during Initialize: " + _cbCharacteristic.Value.ToArray().AsDebugString() + ", " + e);
                }
            }

            if (_characteristic is IControlPoint controlPoint)
            {
                _subscriptions.Register(
                    controlPoint.WriteToCharacteristic
                        .ObserveOn(_bluetoothScheduler)
                        .Subscribe(x => QueueAndMaybeRunWriteCharacteristic(x))
                );
            }

            // A read characteristic reports its connection result later, in
            // UpdatedCharacteristicValue, once the first reply arrives.
            if (_characteristic is IReadCharacteristic readCharacteristic)
            {
                RequestReadCharacteristic();
            }
            else if (_characteristic is INeedsNotifications || _characteristic is INeedsIndications)
            {
                // The notify path reports its connection result in UpdatedNotificationState.
                _peripheral.SetNotifyValue(true, _cbCharacteristic);
                Record(ActionType.Transmission, SharedBluetoothActionType.SetNotifyOrIndicate, new byte[] { 0x01 });
            }
            else
            {
                // no need to do anything
                IsConnected = true;
                _onConnectSuccess();
            }

            // Polling sits apart from the connect chain above, so a characteristic can both
            // connect by another path and also be polled.
            if (_characteristic is IPollingReadCharacteristic pollingReadCharacteristic)
            {
                _subscriptions.Register(
                    pollingReadCharacteristic.ReadRequested
                        .ObserveOn(_bluetoothScheduler)
                        .Subscribe(_ => RequestReadCharacteristic())
                );
            }
        }

        private void QueueAndMaybeRunWriteCharacteristic(WriteToCharacteristicRequest request)
        {
            // Re-entering the lock inside DoNextWriteIfReady is fine, because Monitor locks are
            // re-entrant for the same thread.
            lock (_writeQueue)
            {
                // The message depends on whether a write is already in flight; the queue is listed
                // before the new request is added.
                LogWithPrefix(_currentWrite == null ?
                    $"Writing value {Helper.ByteArrayToHexString(request.Data)}." :
                    $"Adding {Helper.ByteArrayToHexString(request.Data)} to queue '" + string.Join(", ", _writeQueue.Select(x => Helper.ByteArrayToHexString(x.Data))) + "'");

                _writeQueue.Add(request);
                DoNextWriteIfReady();
            }
        }

        private void DoNextWriteIfReady()
        {
            if (_currentWrite == null && _writeQueue.Any())
            {
                // The counter goes up on every start and is reset by a successful write
                // acknowledgement or when a write gives up. It is therefore the number of sends of the current write,
                // including retries.
                _attemptsOfCurrentWrite++;
                _currentWrite = _writeQueue.First();
                _writeQueue.RemoveAt(0);
                // WithoutResponse is chosen whenever the characteristic allows it, even if it also
                // allows WithResponse.
                var writeType = _cbCharacteristic.Properties.HasFlag(CBCharacteristicProperties.WriteWithoutResponse) ?
                    CBCharacteristicWriteType.WithoutResponse : CBCharacteristicWriteType.WithResponse;
                _peripheral.WriteValue(NSData.FromArray(_currentWrite.Data), _cbCharacteristic, writeType);
                var sharedWriteType = writeType == CBCharacteristicWriteType.WithResponse ?
                    SharedBluetoothActionType.WriteWithResponse : SharedBluetoothActionType.WriteWithoutResponse;

                Record(ActionType.Transmission, sharedWriteType, _currentWrite.Data);

                // A write without response gets no acknowledgement, so the slot is freed at once;
                // the next queued request then goes out on the next queue or acknowledgement call.
                if (writeType == CBCharacteristicWriteType.WithoutResponse)
                {
                    _currentWrite = null;
                }
            }
        }

        private void RequestReadCharacteristic()
        {
            _peripheral.ReadValue(_cbCharacteristic);
            Record(ActionType.Transmission, SharedBluetoothActionType.ReadCharacteristicValue, null);
        }

        private void UpdatedNotificationState(object sender, CBCharacteristicEventArgs e)
        {
            // The peripheral raises these events for all of its characteristics, so each handler
            // first filters on this connector's UUID.
            if (!IsThisCharacteristic(e.Characteristic))
            {
                return;
            }

            _lastRecvData.OnNext(DateTime.UtcNow);
            RecordRx(SharedBluetoothActionType.SetNotifyOrIndicateResult, e);

            if (e.Error != null)
            {
                LogWithPrefix("UpdatedNotificationState saw error '" + e.Error.ToLogString() + "'");
            }

            // Every error-free notification-state update calls _onConnectSuccess, so a repeat
            // callback reports success again.
            if (e.Error == null)
            {
                IsConnected = true;
                _onConnectSuccess();
            }
            else
            {
                _onConnectFailed();
            }
        }

        private void WroteCharacteristicValue(object sender, CBCharacteristicEventArgs e)
        {
            if (!IsThisCharacteristic(e.Characteristic))
            {
                return;
            }

            _lastRecvData.OnNext(DateTime.UtcNow);
            RecordRx(SharedBluetoothActionType.WriteResult, e);

            // Under the lock, the result is applied and the next write starts, so no new request
            // can slip in between.
            lock (_writeQueue)
            {
                if (e.Error == null)
                {
                    _attemptsOfCurrentWrite = 0;
                } else
                {
                    LogWithPrefix("WroteCharacteristicValue saw error '" + e.Error.ToLogString() + " writing value " + Helper.ByteArrayToHexString(_currentWrite?.Data ?? new byte[] { }) + "'");
                }

                // Example with MaxAttempts 3: the first send makes the count 1. On error, 1<3, so
                // the request is put back at the front and resent, making the count 2. Another
                // error makes it 3. On a third error, 3<3 fails, so the write is dropped, the
                // count is reset, and the next queued item goes out. That is three sends in all.
                if (RunningInEmbeddedService && e.Error != null && _currentWrite != null)
                {
                    if (_attemptsOfCurrentWrite < _currentWrite.MaxAttempts)
                    {
                        LogWithPrefix($"Retrying characteristic write. Attempts so far {_attemptsOfCurrentWrite} of {_currentWrite.MaxAttempts}");
                        // Putting the failed request back at index 0 makes the DoNextWriteIfReady
                        // call below resend it ahead of anything queued later.
                        _writeQueue.Insert(0, _currentWrite);
                    } else
                    {
                        LogWithPrefix($"Exceeded retry limit writing value {Helper.ByteArrayToHexString(_currentWrite.Data ?? new byte[] { })} limit {_currentWrite.MaxAttempts}");
                        _attemptsOfCurrentWrite = 0;
                    }
                }
                else if (_currentWrite == null)
                {
                    LogWithPrefix("WroteCharacteristicValue was called when we weren't doing a write");
                }
                else if (!_writeQueue.Any())
                {
                    LogWithPrefix($"Finished writing " + Helper.ByteArrayToHexString(_currentWrite?.Data) + " and the write queue is empty");
                } else
                {
                    LogWithPrefix($"Finished writing " + Helper.ByteArrayToHexString(_currentWrite?.Data) + " and writing the next of " + string.Join(", ", _writeQueue.Select(x => Helper.ByteArrayToHexString(x.Data))));
                }

                // Cleared on every path, including a retry, because the retry resends from the
                // queue and not from this field.
                _currentWrite = null;
                DoNextWriteIfReady();
            }
        }

        private void UpdatedCharacteristicValue(object sender, CBCharacteristicEventArgs e)
        {
            if (!IsThisCharacteristic(e.Characteristic))
            {
                return;
            }

            _lastRecvData.OnNext(DateTime.UtcNow);
            RecordRx(SharedBluetoothActionType.ReceivedCharacteristicValue, e);

            // An error is only logged here; a value that is present is still handed on below.
            if (e.Error != null)
            {
                var descriptor = e.Characteristic?.Value == null ? "null" : e.Characteristic.Value.Length + " bytes";
                LogWithPrefix("UpdatedCharacteristicValue saw error '" + e.Error.ToLogString() + "' with value of " + descriptor);
            }

            // With no value there is nothing to parse, and for a read characteristic no connection
            // result is reported.
            if (e.Characteristic?.Value == null)
            {
                LogWithPrefix("UpdatedCharacteristicValue saw null value");
                return;
            }

            try
            {
                _characteristic.HandleAttributeReceived(new Platform.Bluetooth.Interfaces.Attribute(e.Characteristic.Value.ToArray()));
            }
            catch (Exception ex)
            {
                LogWithPrefix($"received invalid attribute: {e.Characteristic.Value.ToArray().AsDebugString()}, {ex}");
            }

            // Only the first reply decides the connection. After a failure IsConnected stays
            // false, so a later reply can still report success or failure.
            if (_characteristic is IReadCharacteristic && !IsConnected)
            {

                if (e.Error == null)
                {
                    IsConnected = true;
                    _onConnectSuccess();
                }
                else
                {
                    _onConnectFailed();
                }
            }
        }

        private bool IsThisCharacteristic(CBCharacteristic cbCharacteristic)
        {
            // UUIDs are compared by their bytes, not by object identity.
            return cbCharacteristic.UUID.Data.SequenceEqual(_cbCharacteristic.UUID.Data);
        }

        /// <summary>
        /// The queue and any in-flight write are left as they are; only the event handlers and the
        /// Rx subscriptions are released.
        /// </summary>
        public void Dispose()
        {
            _peripheral.UpdatedCharacterteristicValue -= UpdatedCharacteristicValue;
            _peripheral.WroteCharacteristicValue -= WroteCharacteristicValue;
            _peripheral.UpdatedNotificationState -= UpdatedNotificationState;
            _subscriptions.Dispose();
        }

        private void LogWithPrefix(string message)
        {
            // Each message carries the device id, the peripheral state and the characteristic's
            // type name, so lines from many connectors can be told apart.
            TrackingLastFileLogger.Log($"Device {_peripheral.GetDeviceId()} with peripheral state {_peripheral.State} for characteristic {_characteristic.GetType().Name} {message}.", GetType().Name);
        }

        /// <summary>
        /// Content is null for requests without a payload, such as reads.
        /// </summary>
        private void Record(ActionType at, SharedBluetoothActionType bat, byte[] content = null)
        {
            try
            {
                _recorder.Record(new MacBluetoothRecordedEvent {
                    ActionType = at,
                    BluetoothActionType = bat,
                    DeviceId = BitConverter.ToString(_peripheral.Identifier.GetBytes()),
                    ServiceUuid = _cbCharacteristic.Service.UUID.Data.ToArray(),
                    CharacteristicUuid = _cbCharacteristic.UUID.Data.ToArray(),
                    Content = content,
                });
            }
            catch
            {
                // If the subject has shut down or been disposed we get an exception but it's OK to ignore
            }
        }

        /// <summary>
        /// For replies, the result is Failure whenever the event has an error, and the content is
        /// whatever value the characteristic holds, which may be null.
        /// </summary>
        private void RecordRx(SharedBluetoothActionType bat, CBCharacteristicEventArgs e)
        {
            try
            {
                _recorder.Record(new MacBluetoothRecordedEvent
                {
                    ActionType = ActionType.Reception,
                    BluetoothActionType = bat,
                    DeviceId = BitConverter.ToString(_peripheral.Identifier.GetBytes()),
                    ServiceUuid = _cbCharacteristic.Service.UUID.Data.ToArray(),
                    CharacteristicUuid = _cbCharacteristic.UUID.Data.ToArray(),
                    Content = e?.Characteristic?.Value?.ToArray(),
                    BluetoothActionResult = e?.Error == null ? BluetoothActionResult.Success : BluetoothActionResult.Failure,
                });
            }
            catch
            {
                // If the subject has shut down or been disposed we get an exception but it's OK to ignore
            }
        }
    }
}
