/*
 * Keeps one Channel per Bluegiga connection number in a locked map and moves each channel through
 * a fixed setup sequence once a device is registered. Create adds a channel and registers the
 * device, which starts attribute discovery. BGLib events then drive the channel: a
 * procedure-completed event ends discovery and starts enabling notifications or indications one
 * characteristic at a time. After that, required characteristics are read one at a time, the
 * device's OnConnected is called, and optional characteristics are read. Each step waits for the
 * previous procedure-completed or attribute-value event, and a disconnect event tears the channel
 * down and removes it from the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Events.Connection;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Extensions;
using ElneTia.Shared;
using Attribute = ElneTia.Devices.Platform.Bluetooth.Interfaces.Attribute;

#pragma warning disable 1591
namespace ElneTia.Devices.Platform.Bluegiga
{
    /// <summary>
    /// Owns the channel map; disposing calls Shutdown, which disconnects every open channel.
    /// </summary>
    public class ChannelFactory : IDisposable
    {
        /// <summary>
        /// Maps connection number to channel; every access locks the map itself because Remove is
        /// also reached from disconnect event handlers.
        /// </summary>
        private readonly Dictionary<byte, Channel> _map = new Dictionary<byte, Channel>();

        public ChannelFactory(BluegigaAdapter dongle)
        {
            if (dongle == null)
            {
                throw new ArgumentNullException("dongle");
            }

            BluegigaAdapter = dongle;
            // This factory-level handler removes the entry for any disconnected connection, so a
            // number can be removed both here and by the channel's own handler.
            BluegigaAdapter.Bglib.BLEEventConnectionDisconnected += (s, e) => Remove(e.connection);
        }

        /// <summary>
        /// Standard dispose pattern: only the disposing path calls Shutdown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Shutdown();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public BluegigaAdapter BluegigaAdapter { get; }

        public IChannel Create(
            AbstractBluegigaDevice device,
            byte number)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // Dictionary.Add throws ArgumentException if this number already has a channel, so a
            // number must be removed by a disconnect or Shutdown before it is reused.
            // RegisterDevice sends the find-information command before the channel is returned.
            lock (_map)
            {
                _map.Add(number, new Channel(BluegigaAdapter, number, this));
                _map[number].RegisterDevice(device);
                return _map[number];
            }
        }

        /// <summary>
        /// Tolerates numbers that are not in the map, which happens when the factory handler and
        /// the channel's own handler both remove the same connection.
        /// </summary>
        internal void Remove(byte number)
        {
            lock (_map)
            {
                if (_map.ContainsKey(number))
                {
                    _map.Remove(number);
                }
            }
        }

        public byte? ChannelForDevice(AbstractBluegigaDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            lock (_map)
            {
                // Linear search by reference equality; returns null when no channel holds the
                // device, including channels whose device was cleared by Release or a disconnect.
                return _map.Values.FirstOrDefault(ch => ch.Device == device)?.Number;
            }
        }

        public void Shutdown()
        {
            lock (_map)
            {
                // The loop runs over an array copy, so entries removed from the map while commands
                // are sent do not affect the iteration.
                foreach (var channel in _map.Values.ToArray())
                {
                    try
                    {
                        // When this command succeeds, cleanup is left to the channel's
                        // OnDisconnected handler once the disconnect event arrives.
                        BluegigaAdapter.SendCommand(
                            BluegigaAdapter.Bglib.BLECommandConnectionDisconnect(
                                channel.Number));
                    }
                    catch
                    {
                        // receiving Error 0x181 / Client Procedure... I think, if dongle power cycled.
                        channel.Release();
                    }
                }

                // Channels are dropped here even if their disconnect command failed. Those channels
                // are released above, because no disconnect event will detach them.
                _map.Clear();
            }
        }

        /// <summary>
        /// Per-connection state machine that runs discovery, then enabling, then reads, with one
        /// outstanding ATT procedure at a time.
        /// </summary>
        private sealed class Channel : IChannel
        {
            // ReSharper disable once SuggestBaseTypeForParameter
            private readonly ChannelFactory _channelFactory;

            /// <summary>
            /// Null once released or disconnected; the event handlers that check it ignore events
            /// in that state.
            /// </summary>
            private AbstractBluegigaDevice _device;
            /// <summary>
            /// Maps ATT handle to UUID bytes as reported by find-information; the first UUID seen
            /// for a handle is kept.
            /// </summary>
            private readonly IDictionary<ushort, byte[]> _attHandles = new Dictionary<ushort, byte[]>();

            /// <summary>
            /// Set while find-information runs; the next procedure-completed event for this
            /// connection ends discovery.
            /// </summary>
            private bool _isDiscoveringAttHandles;

            // Subscriptions are disposed when the channel is disconnected.
            private readonly IList<IDisposable> _subscriptions = new List<IDisposable>();
            /// <summary>
            /// True while notifications or indications are being enabled; each procedure-completed
            /// event dequeues the next characteristic from _characteristicQueue.
            /// </summary>
            private bool _isEnablingCharacteristics;
            private readonly Queue<ICharacteristic> _characteristicQueue = new Queue<ICharacteristic>();
            /// <summary>
            /// Required reads happen before OnConnected; the optional queue below is read after it.
            /// </summary>
            private readonly Queue<IReadCharacteristic> _readCharacteristicQueue = new Queue<IReadCharacteristic>();
            private readonly Queue<IReadCharacteristic> _optionalReadCharacteristicQueue = new Queue<IReadCharacteristic>();
            private bool _isReadingCharacteristics;
            private bool _isReadingOptionalCharacteristics;
            /// <summary>
            /// The characteristic whose response is awaited; OnAttributeValue advances the read
            /// queues only when the incoming value belongs to it.
            /// </summary>
            private ICharacteristic _currentCharacteristic;

            /// <summary>
            /// All four handlers filter by connection number because the BGLib events are shared by
            /// every channel; Release or OnDisconnected detaches them again.
            /// </summary>
            public Channel(BluegigaAdapter dongle, byte number, ChannelFactory channelFactory)
            {
                _channelFactory = channelFactory;
                if (dongle == null)
                {
                    throw new ArgumentNullException("dongle");
                }

                BluegigaAdapter = dongle;
                Number = number;
                BluegigaAdapter.Bglib.BLEEventConnectionDisconnected += OnDisconnected;
                BluegigaAdapter.Bglib.BLEEventATTClientAttributeValue += OnAttributeValue;
                BluegigaAdapter.Bglib.BLEEventATTClientFindInformationFound += OnFindInformationFound;
                BluegigaAdapter.Bglib.BLEEventATTClientProcedureCompleted += OnProcedureCompleted;
            }

            public AbstractBluegigaDevice Device => _device;

            /// <summary>
            /// Used by Shutdown when the disconnect command fails: it clears the device, disposes
            /// subscriptions and detaches handlers, but unlike OnDisconnected it does not
            /// reconnect, clear the queues or remove the channel from the map.
            /// </summary>
            public void Release()
            {
                _device = null;
                _subscriptions.ForEach(disposable => disposable.Dispose());
                _subscriptions.Clear();
                BluegigaAdapter.Bglib.BLEEventConnectionDisconnected -= OnDisconnected;
                BluegigaAdapter.Bglib.BLEEventATTClientAttributeValue -= OnAttributeValue;
                BluegigaAdapter.Bglib.BLEEventATTClientFindInformationFound -= OnFindInformationFound;
                BluegigaAdapter.Bglib.BLEEventATTClientProcedureCompleted -= OnProcedureCompleted;
            }

            public void RegisterDevice(AbstractBluegigaDevice device)
            {
                _device = device;
                DiscoverAttHandles();
            }

            /// <summary>
            /// Returns an empty array for unknown handles, so the UUID comparison in
            /// OnAttributeValue does not match them.
            /// </summary>
            private byte[] UuidForAttHandle(ushort attHandle)
            {
                if (_attHandles.ContainsKey(attHandle))
                {
                    return _attHandles[attHandle];
                }

                return new byte[] { };
            }

            private ushort AttHandleForUuid(byte[] uuid)
            {
                // Returns 0 when no handle has the UUID, because FirstOrDefault on ushort yields
                // 0, and callers treat 0 as not found. If several handles share a UUID, the first
                // one the dictionary enumerates is used.
                return _attHandles.Where(kvp => kvp.Value.SequenceEqual(uuid)).Select(kvp => kvp.Key).FirstOrDefault();
            }

            /// <summary>
            /// Looks for the descriptor one or two handles above the characteristic whose UUID
            /// bytes equal the two-byte value checked below. For example, a characteristic at
            /// handle 0x0010 checks 0x0011 and then 0x0012, and returns 0 if neither matches.
            /// </summary>
            private ushort NotifyAttHandleForUuid(byte[] uuid)
            {
                var attHandle = AttHandleForUuid(uuid);

                // sanity check, Indicate/Notify handles should be within 2 larger than ATT handle.
                if (attHandle == 0)
                {
                    return 0;
                }

                var tmp = (ushort) (attHandle + 1);
                if (_attHandles.ContainsKey(tmp) &&
                    _attHandles[tmp].SequenceEqual(new byte[] { 0x02, 0x29 }))
                {
                    return tmp;
                }

                tmp = (ushort) (attHandle + 2);
                if (_attHandles.ContainsKey(tmp) &&
                    _attHandles[tmp].SequenceEqual(new byte[] { 0x02, 0x29 }))
                {
                    return tmp;
                }

                return 0;
            }

            /// <summary>
            /// Clears old handles and runs find-information over handles 1 to 65535. Found events
            /// fill _attHandles, and the closing procedure-completed event moves on to enabling
            /// characteristics.
            /// </summary>
            private void DiscoverAttHandles()
            {
                _isDiscoveringAttHandles = true;
                _attHandles.Clear();
                BluegigaAdapter.SendCommand(
                    BluegigaAdapter.Bglib.BLECommandATTClientFindInformation(Number, 1, ushort.MaxValue));
            }

            private BluegigaAdapter BluegigaAdapter { get; }

            public byte Number { get; }

            /// <summary>
            /// Sets the adapter to Connecting before sending GAP connect-direct with the device's
            /// hex Id converted to bytes and its address type; returns what SendCommand returns.
            /// </summary>
            public ushort InvokeGAPConnectDirectCommand(AbstractBluegigaDevice device)
            {
                if (device == null)
                {
                    throw new ArgumentNullException("device");
                }

                BluegigaAdapter.State = AdapterState.Connecting;
                return BluegigaAdapter
                    .SendCommand(
                        BluegigaAdapter.Bglib.BLECommandGAPConnectDirect(
                            Helper.HexStringToByteArray(device.Id),
                            device.AddressType,
                            24,
                            360,
                            72,
                            0));
            }

            public ushort InvokeGetRssiCommand()
            {
                return BluegigaAdapter.SendCommand(BluegigaAdapter.Bglib.BLECommandConnectionGetRssi(Number));
            }

            public ushort InvokeWriteAttributeCommand(byte[] uuid, byte[] data)
            {
                // Resolves the UUID through AttHandleForUuid; when nothing matches, handle 0 is
                // passed on to the write.
                return InvokeWriteAttributeCommand(AttHandleForUuid(uuid), data);
            }

            public ushort InvokeWriteAttributeCommand(ushort atthandle, byte[] data)
            {
                return BluegigaAdapter.SendCommand(
                    BluegigaAdapter.Bglib.BLECommandATTClientAttributeWrite(
                        Number,
                        atthandle,
                        data));
            }

            private void OnAttributeValue(object sender, AttributeValueEventArgs e)
            {
                if (e.Connection != Number ||
                    _device == null)
                {
                    return;
                }

                // Delivers the value to every device characteristic whose UUID matches the
                // handle's UUID. A handler that throws is logged, and the remaining
                // characteristics still get the value.
                var characteristics = _device.AllCharacteristics
                    .Where(characteristic => characteristic.Uuid.SequenceEqual(UuidForAttHandle(e.AttHandle)))
                    .ToArray();

                foreach (var characteristic in characteristics)
                {
                    try
                    {
                        characteristic.HandleAttributeReceived(new Attribute(e.Value));
                    }
                    catch (Exception ex)
                    {
                        TrackingLastFileLogger.LastInstance?.WriteLine(
                            $"Invalid attribute received: {e.Value}, {ex}",
                            this.GetType().Name);
                    }
                }

                // Only the value for the characteristic currently being read advances the
                // sequence; notifications for other characteristics stop here.
                if (!characteristics.Contains(_currentCharacteristic))
                {
                    return;
                }

                // When the required queue is empty, OnConnected fires and control falls through in
                // the same call to start reading optional characteristics.
                if (_isReadingCharacteristics)
                {
                    if (_device == null)
                    {
                        _isReadingCharacteristics = false;
                        return;
                    }

                    if (_readCharacteristicQueue.Any())
                    {
                        _currentCharacteristic = _readCharacteristicQueue.Dequeue();
                        ReadCharacteristic(_currentCharacteristic);
                        return;
                    }

                    _isReadingCharacteristics = false;
                    _device.OnConnected();
                    _isReadingOptionalCharacteristics = true;
                }

                if (_isReadingOptionalCharacteristics)
                {
                    if (_device == null)
                    {
                        _isReadingOptionalCharacteristics = false;
                        return;
                    }

                    if (_optionalReadCharacteristicQueue.Any())
                    {
                        _currentCharacteristic = _optionalReadCharacteristicQueue.Dequeue();
                        ReadCharacteristic(_currentCharacteristic);
                        return;
                    }

                    _isReadingOptionalCharacteristics = false;
                }
            }

            /// <summary>
            /// Acts only for this channel's connection and only while a device is attached.
            /// </summary>
            private void OnDisconnected(object sender, DisconnectedEventArgs e)
            {
                if (e.connection != Number ||
                    _device == null)
                {
                    return;
                }

                if (_device.State == DeviceState.Connected)
                {
                    TrackingLastFileLogger.LastInstance?.WriteLine($"Channel OnDisconnected unexpectedly - {Device.Name}:{Device.Id} - Reason: {e.reason} - Connection: {e.connection}", GetType().Name);
                }

                // Unless the device was already disconnecting or disconnected, the drop is treated
                // as a lost connection: search restarts, a new connect-direct is sent and the loss
                // is reported, all before the device reference is cleared.
                if (_device.State != DeviceState.Disconnecting && _device.State != DeviceState.Disconnected)
                {
                    _device.StartSearch();
                    InvokeGAPConnectDirectCommand(_device);
                    _device.DoHardwareConnectionLost();
                }

                // Tears down the same way as Release, and also clears the pending queues and
                // removes the channel from the factory; after this the channel receives no more
                // events.
                _device = null;
                _subscriptions.ForEach(disposable => disposable.Dispose());
                _subscriptions.Clear();

                BluegigaAdapter.Bglib.BLEEventConnectionDisconnected -= OnDisconnected;
                BluegigaAdapter.Bglib.BLEEventATTClientAttributeValue -= OnAttributeValue;
                BluegigaAdapter.Bglib.BLEEventATTClientFindInformationFound -= OnFindInformationFound;
                BluegigaAdapter.Bglib.BLEEventATTClientProcedureCompleted -= OnProcedureCompleted;
                _characteristicQueue.Clear();
                _readCharacteristicQueue.Clear();
                _optionalReadCharacteristicQueue.Clear();

                _channelFactory.Remove(Number);
            }

            /// <summary>
            /// Records each discovered handle with its UUID; a repeated handle keeps its first
            /// UUID.
            /// </summary>
            private void OnFindInformationFound(object sender, FindInformationFoundEventArgs e)
            {
                if (e.connection != Number)
                {
                    return;
                }

                if (!_attHandles.ContainsKey(e.chrhandle))
                {
                    _attHandles.Add(e.chrhandle, e.uuid);
                }
            }

            private void OnProcedureCompleted(object sender, ProcedureCompletedEventArgs e)
            {
                // A null e comes from EnableCharacteristic skipping a characteristic that has no
                // notify handle; in that case the connection filter is bypassed.
                if ((e != null && e.connection != Number) ||
                    _device == null)
                {
                    return;
                }
                // Once the device is connected, a null event returns early and a non-zero result
                // is logged; real events still fall through to the state checks below.
                if (_device.State == DeviceState.Connected)
                {
                    if (e == null)
                    {
                        return;
                    }
                    if (e.result != 0)
                    {
                        TrackingLastFileLogger.LastInstance?.WriteLine($"Channel OnProcedureCompleted after connected - {Device.Name}:{Device.Id} - Chrhandle: {e.chrhandle} - Connection: {e.connection} - Result: {e.result} - Uuid: {UuidForAttHandle(e.chrhandle).AsDebugString()}", GetType().Name);
                    }
                }

                // Discovery is finished, so control-point writes are wired up and then enabling
                // notifications starts.
                if (_isDiscoveringAttHandles)
                {
                    _isDiscoveringAttHandles = false;
                    EnableControlPointWriting();
                    EnableCharacteristics();
                    return;
                }

                if (_isEnablingCharacteristics)
                {
                    if (_device == null)
                    {
                        _isEnablingCharacteristics = false;
                        return;
                    }

                    // Each completed enable write dequeues the next characteristic; when the queue
                    // is empty, reading begins.
                    if (_characteristicQueue.Any())
                    {
                        _currentCharacteristic = _characteristicQueue.Dequeue();
                        EnableCharacteristic(_currentCharacteristic);
                        return;
                    }

                    _currentCharacteristic = null;
                    _isEnablingCharacteristics = false;
                    ReadCharacteristics();
                    return;
                }
            }

            /// <summary>
            /// Subscribes each control point's outgoing data so every emitted value becomes an
            /// attribute write to that control point's UUID; these subscriptions are disposed on
            /// release or disconnect.
            /// </summary>
            private void EnableControlPointWriting()
            {
                var device = _device;
                device?.AllCharacteristics.OfType<IControlPoint>().ToList().ForEach(controlPoint =>
                    _subscriptions.Add(
                        controlPoint.WriteToCharacteristic.Subscribe(
                            data =>
                            {
                                InvokeWriteAttributeCommand(controlPoint.Uuid, data);
                            })));
            }

            /// <summary>
            /// Queues every characteristic that is not a read characteristic and enables the first
            /// one; the rest follow from procedure-completed events. If nothing is queued, only the
            /// flag is cleared.
            /// </summary>
            private void EnableCharacteristics()
            {
                if (_device == null)
                {
                    return;
                }

                _isEnablingCharacteristics = true;
                _device.AllCharacteristics.ForEach(chara =>
                {
                    if (!(chara is IReadCharacteristic))
                    {
                        _characteristicQueue.Enqueue(chara);
                    }
                });

                if (_characteristicQueue.Any())
                {
                    _currentCharacteristic = _characteristicQueue.Dequeue();
                    EnableCharacteristic(_currentCharacteristic);
                }
                else
                {
                    _isEnablingCharacteristics = false;
                }
            }

            private void EnableCharacteristic(ICharacteristic characteristic)
            {
                // A characteristic without a notify handle is skipped by calling
                // OnProcedureCompleted directly, which dequeues the next one in the same call
                // stack. Otherwise the enable value written depends on whether the characteristic
                // needs indications.
                var notifyAttHandle = NotifyAttHandleForUuid(characteristic.Uuid);
                if (notifyAttHandle == 0)
                {
                    OnProcedureCompleted(null, null);
                    return;
                }

                InvokeWriteAttributeCommand(
                    notifyAttHandle,
                    characteristic is INeedsIndications
                        ? BluegigaData.EnableIndicationBytes
                        : BluegigaData.EnableNotificationBytes);
            }

            /// <summary>
            /// Splits read characteristics into required and optional queues and reads the first
            /// required one. With no required ones, OnConnected fires at once and optional reads
            /// start; later reads are chained from OnAttributeValue.
            /// </summary>
            private void ReadCharacteristics()
            {
                if (_device == null)
                {
                    return;
                }

                _isReadingCharacteristics = false;
                _isReadingOptionalCharacteristics = false;
                _device.AllCharacteristics.OfType<IReadCharacteristic>().ToList().ForEach(chara =>
                {
                    if (chara.IsOptional)
                    {
                        _optionalReadCharacteristicQueue.Enqueue(chara);
                        return;
                    }

                    _readCharacteristicQueue.Enqueue(chara);
                });

                if (_readCharacteristicQueue.Any())
                {
                    _isReadingCharacteristics = true;
                    _currentCharacteristic = _readCharacteristicQueue.Dequeue();
                    ReadCharacteristic(_currentCharacteristic);
                }
                else
                {
                    _device.OnConnected();

                    if (_optionalReadCharacteristicQueue.Any())
                    {
                        _isReadingOptionalCharacteristics = true;
                        _currentCharacteristic = _optionalReadCharacteristicQueue.Dequeue();
                        ReadCharacteristic(_currentCharacteristic);
                    }
                }
            }

            private void ReadCharacteristic(ICharacteristic characteristic)
            {
                var attHandle = AttHandleForUuid(characteristic.Uuid);

                // A missing handle disconnects the device for a required characteristic. For an
                // optional one during optional reads, it moves straight to the next optional
                // characteristic, recursing until one is found or the queue is empty.
                if (attHandle == 0)
                {
                    if (!characteristic.IsOptional)
                    {
                        TrackingLastFileLogger.LastInstance?.WriteLine(
                            $"Disconnecting device because ReadCharacteristic did not find an AttHandle for a non-optional readcharacteristic.  Device: {Device.Name}:{Device.Id} - ReadCharacteristic UUID: {characteristic.Uuid.AsDebugString()}",
                            GetType().Name);
                        _device.Disconnect();
                    }
                    else if (_isReadingOptionalCharacteristics)
                    {
                        if (_optionalReadCharacteristicQueue.Any())
                        {
                            _currentCharacteristic = _optionalReadCharacteristicQueue.Dequeue();
                            ReadCharacteristic(_currentCharacteristic);
                        }
                        else
                        {
                            _isReadingOptionalCharacteristics = false;
                        }
                    }

                    return;
                }

                // The answer arrives through OnAttributeValue, which then reads the next queued
                // characteristic.
                BluegigaAdapter.SendCommand(
                    BluegigaAdapter.Bglib.BLECommandATTClientReadByHandle(
                        Number,
                        attHandle));

                // subscribe to the readrequested
                if (characteristic is IPollingReadCharacteristic)
                {
                    // Polling characteristics also get a subscription that sends the same read
                    // again for every ReadRequested signal, reusing the handle found now.
                    _subscriptions.Add((characteristic as IPollingReadCharacteristic).ReadRequested.Subscribe(
                        _ => BluegigaAdapter.SendCommand(
                            BluegigaAdapter.Bglib.BLECommandATTClientReadByHandle(
                                Number,
                                attHandle))));
                }
            }
        }
    }
}
#pragma warning restore 1591
