/*
 * Drives one Bluegiga BLE dongle at a time. It waits for a dongle connection, resets it with
 * disconnects and a hello, then scans. It turns advertisements into devices through the factories
 * and opens at most one pending GAP connection at a time, for devices that show user intent to
 * connect. BGLib events for each connection handle are routed to the BluegigaChannel stored under
 * that handle in _map. All mutable state is guarded by _syncRoot. When the dongle's message stream
 * completes, channels, timers and handlers are torn down and the adapter waits for a different
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Bluegiga.BLE.Events.Connection;
using Bluegiga.BLE.Responses.System;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluegiga.BluegigaCommands;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Studio.Bluegiga;
using Helper = ElneTia.Devices.Platform.Bluetooth.Helper;

namespace ElneTia.Devices.Platform.Bluegiga
{
    public class BluegigaAdapter : IBluegigaAdapter, IDisposable
    {
        private readonly DeviceService _deviceService;
        private readonly IBluegigaHardwareConnector _bluegigaHardwareConnector;
        private readonly IList<IBluegigaDeviceFactory> _factories;
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly IBluegigaRecorder _recorder;

        /// <summary>
        /// Guards _map, _deviceBeingConnected, _bluegigaConnection and every BGLib send. Incoming
        /// messages are also parsed under it, so every BGLib event handler below runs with this
        /// lock already held; Monitor locks are re-entrant, so the nested locks in those handlers
        /// do not deadlock.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly AdvertisingDataReader _advertisingDataReader;
        private readonly BluegigaDiscoveryTracking _discoveryTracking = new BluegigaDiscoveryTracking();
        /// <summary>
        /// Open channels keyed by the dongle's connection handle. An entry is added when a
        /// connected-and-encrypted status arrives for the pending device, and removed when the
        /// channel closes or DisconnectDevice runs.
        /// </summary>
        private readonly Dictionary<byte, BluegigaChannel> _map = new Dictionary<byte, BluegigaChannel>();
        /// <summary>
        /// The single device with a GAP connect in flight. While it is non-null, scan responses
        /// start no further connects and LostDeviceTimer does not report this device as lost.
        /// </summary>
        private AbstractBluegigaDevice _deviceBeingConnected;
        private readonly QueuedBGLib Bglib;
        /// <summary>
        /// Set only after the dongle answers the reset hello, so Dispose sends nothing to a dongle
        /// that never finished the reset.
        /// </summary>
        private IBluegigaDongleConnection _bluegigaConnection;
        private IDisposable _scheduledTimerToDetectLostDevices;
        private IDisposable _periodicPing;

        public BluegigaAdapter(
            DeviceService deviceService,
            IBluegigaHardwareConnector bluegigaHardwareConnector,
            IList<IBluegigaDeviceFactory> factories,
            IDeviceScheduler deviceScheduler,
            IBluegigaRecorder recorder)
        {
            _deviceService = deviceService;
            _bluegigaHardwareConnector = bluegigaHardwareConnector;
            _factories = factories;
            _deviceScheduler = deviceScheduler;
            _recorder = recorder;
            // The reader uses TryToCreateDevice as its callback to turn advertising data into a
            // tracked device.
            _advertisingDataReader = new AdvertisingDataReader(TryToCreateDevice);
            Bglib = new QueuedBGLib(recorder);
            // Passing null only filters out null connections, so the first real connection offered
            // is used.
            WaitForDongleConnectionOtherThan(null);
        }

        public IObservable<AbstractBluegigaDevice> DeviceDiscovered => _discoveryTracking.DeviceDiscovered;

        public IObservable<AbstractBluegigaDevice> DeviceLost => _discoveryTracking.DeviceLost;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_syncRoot)
                {
                    if (_bluegigaConnection != null)
                    {
                        // Ends any scan or connect procedure, then asks the dongle to disconnect
                        // every mapped channel, iterating over a snapshot of the map's values.
                        Bglib.SendCommand(_bluegigaConnection, new BLECommandGAPEndProcedure());

                        foreach (var channel in _map.Values.ToArray())
                        {
                            Bglib.SendCommand(_bluegigaConnection, new BLECommandConnectionDisconnect(channel.ChannelNumber));
                        }
                    }
                }
                _scheduledTimerToDetectLostDevices?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A device that already owns a channel is reported connected at once. Otherwise it is only
        /// marked seen and waiting. The actual connect starts later in BLEEventGAPScanResponse,
        /// when a scan response arrives for it and its state shows user intent to connect.
        /// </summary>
        public void ConnectDevice(AbstractBluegigaDevice device)
        {
            lock (_syncRoot)
            {
                if (_map.Values.Any(channel => channel.Device == device))
                {
                    device.HardwareOnConnected();
                    return;
                }

                _discoveryTracking.ReportDeviceSeen(device.Id);
                device.HardwareOnWaitingToCreateChannel();
            }
        }

        public void DisconnectDevice(AbstractBluegigaDevice device)
        {
            lock (_syncRoot)
            {
                // A connect is in flight for this device. The state is set back to
                // creating-channel, and no command cancels the pending connect here.
                if (_deviceBeingConnected == device)
                {
                    device.HardwareOnCreatingChannel();
                }
                else if (_map.Values.Any(channel => channel.Device == device))
                {
                    var channel = _map.Values.FirstOrDefault(ch => ch.Device == device);
                    // The entry is removed before DisconnectChannel so that the channel's close
                    // callback finds nothing left to remove.
                    _map.Remove(channel.ChannelNumber);
                    channel.DisconnectChannel(true, false);
                }
                else
                {
                    device.HardwareOnDisconnected(true);
                }
            }
        }


        /// <summary>
        /// Take(1) makes each call adopt exactly one connection. After that connection is lost, the
        /// adapter calls this again with it, so the same object is never picked up twice in a row.
        /// </summary>
        private void WaitForDongleConnectionOtherThan(IBluegigaDongleConnection existingDongleConnecting)
        {
            _bluegigaHardwareConnector.AvailableDongleConnection
                .Where(connection => connection != existingDongleConnecting && connection != null)
                .Take(1)
                .Subscribe(UseDongleConnection);
        }

        private void UseDongleConnection(IBluegigaDongleConnection connection)
        {
            lock (_syncRoot)
            {
                // A parse failure is logged and the connection is closed instead of letting the
                // exception escape the subscription.
                connection.ReceivedMessage.Subscribe(message =>
                {
                    lock (_syncRoot)
                    {
                        try
                        {
                            Bglib.Parse(message);
                        }
                        catch (Exception e)
                        {
                            Log("BGLib.Parse throw exception exception: " + e , true);
                            connection.Close();
                        }
                    }
                });
                Log("Reseting channels and scan activity.");
                Bglib.SetLoggingEnabled(false);
                // Disconnects handles 0, 1 and 2 and ends any GAP procedure, clearing state left
                // on the dongle. Logging is off during this reset.
                for (var i = 0; i < 3; i++)
                {
                    Bglib.SendCommand(connection, new BLECommandConnectionDisconnect((byte)i));
                }


                Bglib.SendCommand(connection, new BLECommandGAPEndProcedure());
                Bglib.SendCommand(connection, new BLECommandSystemHello());
                // Races the hello response (true) against the end of the message stream (false);
                // only the first result is used.
                Observable
                    .Merge(
                        Observable
                            .FromEventPattern<HelloEventHandler, object, HelloEventArgs>(
                                h => Bglib.BLEResponseSystemHello += h,
                                h => Bglib.BLEResponseSystemHello -= h)
                            .Select(_ => true),
                        LostConnection(connection).Select(_ => false))
                    .Take(1)
                    .Subscribe(wasSuccessful => {
                        lock (_syncRoot)
                        {
                            Bglib.SetLoggingEnabled(true);
                            if (wasSuccessful)
                            {
                                // The connection becomes current only after the dongle answered
                                // the hello. The event handlers attached next are detached again
                                // in the loss handler, so a later connection does not attach them
                                // twice.
                                _bluegigaConnection = connection;
                                Log("Finished reseting channels and scan activity.");
                            
                                Bglib.BLEEventGAPScanResponse += BLEEventGAPScanResponse;
                                Bglib.BLEResponseGAPConnectDirect += BLEResponseGAPConnectDirect;
                                Bglib.BLEEventConnectionStatus += BLEEventConnectionStatus;
                                Bglib.BLEEventConnectionDisconnected += BLEEventConnectionDisconnected;
                                Bglib.BLEEventATTClientFindInformationFound += BLEEventATTClientFindInformationFound;
                                Bglib.BLEEventATTClientAttributeValue += BLEEventATTClientAttributeValue;
                                Bglib.BLEEventATTClientProcedureCompleted += BLEEventATTClientProcedureCompleted;
                                Bglib.BLEResponseConnectionGetRssi += BLEResponseConnectionGetRssi;

                                // Runs the lost-device check every LostDeviceInterval on the
                                // shared event-loop scheduler.
                                _scheduledTimerToDetectLostDevices = Observable
                                    .Interval(BluegigaParameters.LostDeviceInterval)
                                    .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                                    .Subscribe(_ => LostDeviceTimer());

                                // Sends a hello every DonglePingInterval, starting one interval
                                // after setup.
                                _periodicPing = Observable.Timer(
                                        BluegigaParameters.DonglePingInterval,
                                        BluegigaParameters.DonglePingInterval,
                                        _deviceScheduler.GetSharedEventLooperScheduler())
                                    .Subscribe(_ =>
                                    {
                                        lock (_syncRoot)
                                        {
                                            Bglib.SendCommand(connection, new BLECommandSystemHello());
                                        }
                                    });

                                // Loss handler. It clears the pending connect, closes every
                                // channel, reports all devices lost, stops both timers, resets the
                                // command queue, detaches the handlers and waits for a different
                                // connection. It iterates a snapshot because channel close
                                // callbacks remove entries from _map.
                                LostConnection(connection).Take(1).Subscribe(_ => {
                                    lock (_syncRoot)
                                    {
                                        Log("Stopped listening to channel status and scan results.");
                                        _deviceBeingConnected = null;
                                        var channels = _map.Values.ToArray();
                                        foreach (var channel in channels)
                                        {
                                            channel.DisconnectChannel(true, false);
                                        }

                                        _discoveryTracking.ReportAllDevicesLost();
                                        _periodicPing?.Dispose();
                                        _periodicPing = null;
                                        _scheduledTimerToDetectLostDevices?.Dispose();
                                        _scheduledTimerToDetectLostDevices = null;
                                        Bglib.ResetQueueState();
                                        Bglib.BLEEventGAPScanResponse -= BLEEventGAPScanResponse;
                                        Bglib.BLEResponseGAPConnectDirect -= BLEResponseGAPConnectDirect;
                                        Bglib.BLEEventConnectionStatus -= BLEEventConnectionStatus;
                                        Bglib.BLEEventConnectionDisconnected -= BLEEventConnectionDisconnected;
                                        Bglib.BLEEventATTClientFindInformationFound -= BLEEventATTClientFindInformationFound;
                                        Bglib.BLEEventATTClientAttributeValue -= BLEEventATTClientAttributeValue;
                                        Bglib.BLEEventATTClientProcedureCompleted -= BLEEventATTClientProcedureCompleted;
                                        Bglib.BLEResponseConnectionGetRssi -= BLEResponseConnectionGetRssi;
                                        WaitForDongleConnectionOtherThan(connection);
                                    }
                                });

                                // Requests system info. No handler for the response is attached
                                // here.
                                Bglib.SendCommand(connection, new BLECommandSystemGetInfo());
                                StartDiscovery();
                            }
                            else
                            {
                                Log("Bluegiga dongle was lost before finishing reseting channels and scan activity");
                                // The dongle vanished mid-reset. Queue state is cleared and
                                // handlers were never attached, so nothing else needs undoing.
                                Bglib.ResetQueueState();
                                WaitForDongleConnectionOtherThan(connection);
                            }
                        }
                    });

            }
        }

        /// <summary>
        /// Restarts scanning. It is called after setup, after a failed direct connect, and after a
        /// new channel's first ATT procedure completes or the channel closes.
        /// </summary>
        private void StartDiscovery()
        {
            lock (_syncRoot)
            {
                Bglib.SendCommand(_bluegigaConnection, new BLECommandGAPSetScanParameters(200, 100, 1));
                Bglib.SendCommand(_bluegigaConnection, new BLECommandGAPDiscover(1));
            }
        }

        /// <summary>
        /// Returns false when no factory matches the advertising data. Otherwise it builds the
        /// device and copies the raw address, address type and RSSI onto it before handing it to
        /// discovery tracking.
        /// </summary>
        private bool TryToCreateDevice(AdvertisingData advertisingData)
        {
            var factory = DeviceFactoryPicker.SelectDeviceFactory(_factories, advertisingData);
            if (factory == null)
            {
                return false;
            }

            var device = factory.Create(advertisingData.Id, advertisingData, _deviceService, this);
            device.RawId = advertisingData.RawId;
            device.AddressType = advertisingData.AddressType;
            device.NotifyRssiDataReceived(advertisingData.Rssi);
            _discoveryTracking.TrackNewDevice(device, advertisingData);
            return true;
        }

        private void BLEEventGAPScanResponse(object sender, global::Bluegiga.BLE.Events.GAP.ScanResponseEventArgs e)
        {
            // The scan response is handed to the reader before the lock is taken, so a device for
            // a first-seen address may be created here and then found just below.
            _advertisingDataReader.HandleScanResponse(e);

            lock (_syncRoot)
            {
                var device = _discoveryTracking.ReportDeviceSeen(Helper.ByteArrayToHexString(e.sender));
                // Null means no tracked device has this sender address, so nothing more is done.
                if (device != null)
                {
                    device.NotifyRssiDataReceived(e.rssi);
                    // A connect is attempted only when the device wants one, no other connect is
                    // pending, and the device has no channel yet.
                    if (!device.State.ShowsUserIntentToConnect())
                    {
                        return;
                    }
                    if (_deviceBeingConnected != null)
                    {
                        return;
                    }
                    if (_map.Values.Any(channel => channel.Device == device))
                    {
                        return;
                    }

                    _deviceBeingConnected = device;
                    _discoveryTracking.ReportDeviceSeen(device.Id);
                    // Scanning is ended before the direct connect is sent. It is resumed by
                    // StartDiscovery once the connect fails or the new channel settles.
                    Bglib.SendCommand(_bluegigaConnection, new BLECommandGAPEndProcedure());
                    Bglib.SendCommand(
                        _bluegigaConnection,
                        new BLECommandGAPConnectDirect(device.RawId, device.AddressType, 24, 360, 200, 0));
                }
            }
        }

        private void BLEResponseGAPConnectDirect(object sender, global::Bluegiga.BLE.Responses.GAP.ConnectDirectEventArgs e)
        {
            // A result of zero only means the dongle accepted the request. Success is confirmed by
            // BLEEventConnectionStatus.
            if (e.result == 0)
            {
                // Success
                // We will get a connection event soon to confirm,
                // and discover services and characteristics.
                return;
            }

            // Failure
            lock (_syncRoot)
            {
                // A failure with no pending device is only logged. In both branches scanning is
                // restarted, because it was ended before the connect.
                if (_deviceBeingConnected == null)
                {
                    Log(
                        "BLEResponseGAPConnectDirect failed with status " +
                        LoggedBGLib.FormatBluegigaErrorCode(e.result) +
                        " when we weren't connecting a device.");
                }
                else
                {
                    var device = _deviceBeingConnected;
                    _deviceBeingConnected = null;
                    Log(
                        "BLEResponseGAPConnectDirect failed with status " +
                        LoggedBGLib.FormatBluegigaErrorCode(e.result) +
                        " while connecting " + device.Name + ":" + device.Id + ".");
                    // Passes false, the same parameter the channel close path fills from
                    // CanRetryConnection.
                    device.HardwareOnDisconnected(false);
                }
                StartDiscovery();
            }
        }

        private void BLEEventConnectionStatus(object sender, global::Bluegiga.BLE.Events.Connection.StatusEventArgs e)
        {
            const byte CONNECTION_CONNECTED_FLAG = 1 << 0;
            const byte CONNECTION_ENCRYPTED_FLAG = 1 << 2;
            const byte ExpectedFlags =
                CONNECTION_CONNECTED_FLAG |
                CONNECTION_ENCRYPTED_FLAG;
            // Both the connected bit and the encrypted bit must be set. For example, flags 0x01
            // give 0x01 & 0x05 = 0x01, which is not 0x05, so the event is ignored; flags 0x05 or
            // 0x07 pass.
            if ((e.flags & ExpectedFlags) != ExpectedFlags)
            {
                // Ignore redundant connection status events.
                return;
            }

            lock (_syncRoot)
            {
                // The event's address is compared as a hex string with the pending device's Id,
                // the same form used for scan responses.
                if (_deviceBeingConnected?.Id == Helper.ByteArrayToHexString(e.address))
                {
                    var device = _deviceBeingConnected;
                    _deviceBeingConnected = null;
                    Log($"Channel creation succeeded for {device.Name}:{device.Id} with connection:{e.connection}.");
                    var channelNumber = e.connection;
                    // Captured by the send callback below. Once the close callback sets it,
                    // further commands for this channel are dropped instead of being sent to the
                    // dongle.
                    var channelWasClosed = false;
                    // Emits once, 2000 ms after subscription, on the shared scheduler, and never
                    // completes.
                    var delayedFlush = Observable.Create<Unit>(observer =>
                        _deviceScheduler.GetSharedEventLooperScheduler()
                            .Schedule(string.Empty, TimeSpan.FromMilliseconds(2000),
                                (_, _) =>
                                {
                                    observer.OnNext(Unit.Default);
                                    return Disposable.Empty;
                                }));
                    // Ticks every RssiQueryIntervalInSeconds. The RSSI responses come back through
                    // BLEResponseConnectionGetRssi by handle.
                    var retrieveRSSI =
                        Observable
                            .Interval(TimeSpan.FromSeconds(Constants.RssiQueryIntervalInSeconds))
                            .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                            .Select(_ => Unit.Default);
                    _map.Add(
                        channelNumber,
                        new BluegigaChannel(
                            device,
                            channelNumber,
                            device.AllCharacteristics,
                            command =>
                            {
                                lock (_syncRoot)
                                {
                                    if (!channelWasClosed)
                                    {
                                        Bglib.SendCommand(_bluegigaConnection, command);
                                    }
                                }
                            },
                            delayedFlush,
                            retrieveRSSI,
                            () =>
                            {
                                device.HardwareOnConnected();
                            },
                            (connectionClosedArgs =>
                            {
                                lock (_syncRoot)
                                {
                                    channelWasClosed = true;
                                    if (_map.ContainsKey(channelNumber))
                                    {
                                        _map.Remove(channelNumber);
                                    }

                                    device.HardwareOnDisconnected(connectionClosedArgs.CanRetryConnection);
                                    // A timeout with no intent to reconnect reports the device
                                    // lost. A close without a timeout reports it seen again. A
                                    // timeout while intent remains reports neither, leaving the
                                    // decision to the lost-device timer.
                                    if (connectionClosedArgs.ConnectionTimedOut && !device.State.ShowsUserIntentToConnect())
                                    {
                                        _discoveryTracking.ReportDeviceLost(device.Id);
                                        return;
                                    }
								    // The device is not lost, just disconnected.
                                    if (!connectionClosedArgs.ConnectionTimedOut)
                                    {
                                        _discoveryTracking.ReportDeviceSeen(device.Id);
                                    }
                                }
                            })));
                    // Discovery starts only after the channel is in _map, so the find-information
                    // events it causes are routed to this channel.
                    _map[channelNumber].InitiateCharacteristicDiscovery();
                    // Scanning resumes after the first ATT procedure completes or the channel
                    // closes on this handle. If the dongle is lost first, the result is false and
                    // no scan is started.
                    Observable
                        .Merge(
                            Observable.Merge(
                                    BluegigaChannelCommand.AttProcedureCompletedObservable(Bglib, channelNumber),
                                    BluegigaChannelCommand.ChannelClosedObservable(Bglib, channelNumber))
                                .Select(_ => true),
                            LostConnection(_bluegigaConnection).Select(_ => false))
                        .Take(1)
                        .Subscribe(shouldStartDiscovery =>
                        {
                            if (shouldStartDiscovery)
                            {
                                StartDiscovery();
                            }
                        });
                    device.HardwareOnInitializingChannel();
                }
                else if (!_map.ContainsKey(e.connection))
                {
                    Bglib.SendCommand(_bluegigaConnection, new BLECommandConnectionDisconnect(e.connection));
                }
            }
        }

        private void BLEEventConnectionDisconnected(object sender, DisconnectedEventArgs e)
        {
            lock (_syncRoot)
            {
                BluegigaChannel channel;
                // Events for handles not in _map are dropped. The other per-handle routers below
                // follow the same rule.
                if (_map.TryGetValue(e.connection, out channel))
                {
                    channel.BLEEventConnectionDisconnected(e);
                }
            }
        }

        private void BLEEventATTClientFindInformationFound(
            object sender,
            global::Bluegiga.BLE.Events.ATTClient.FindInformationFoundEventArgs e)
        {
            lock (_syncRoot)
            {
                BluegigaChannel channel;
                if (_map.TryGetValue(e.connection, out channel))
                {
                    channel.BLEEventATTClientFindInformationFound(e);
                }
            }
        }

        private void BLEEventATTClientAttributeValue(
            object sender,
            global::Bluegiga.BLE.Events.ATTClient.AttributeValueEventArgs e)
        {
            lock (_syncRoot)
            {
                BluegigaChannel channel;
                if (_map.TryGetValue(e.connection, out channel))
                {
                    channel.BLEEventATTClientAttributeValue(e);
                }
            }
        }

        private void BLEEventATTClientProcedureCompleted(
                object sender,
                global::Bluegiga.BLE.Events.ATTClient.ProcedureCompletedEventArgs e)
        {
            lock (_syncRoot)
            {
                BluegigaChannel channel;
                if (_map.TryGetValue(e.connection, out channel))
                {
                    channel.BLEEventATTClientProcedureCompleted(e);
                }
            }
        }

        private void BLEResponseConnectionGetRssi(object sender, global::Bluegiga.BLE.Responses.Connection.GetRssiEventArgs e)
        {
            lock (_syncRoot)
            {
                BluegigaChannel channel;
                if (_map.TryGetValue(e.connection, out channel))
                {
                    // RSSI responses update the device directly rather than going through the
                    // channel.
                    channel.Device.NotifyRssiDataReceived(e.rssi);
                }
            }
        }

        /// <summary>
        /// Reports tracked devices as lost, excluding the device with a pending connect and any
        /// device that owns a channel.
        /// </summary>
        private void LostDeviceTimer()
        {
            lock (_syncRoot)
            {
                _discoveryTracking.CheckForAndReportLostDevices(
                    device => _deviceBeingConnected == device || _map.Values.Any(channel => channel.Device == device));
            }
        }

        private void Log(string message, bool? indexWithLogEntries = null)
        {
            TrackingLastFileLogger.Log(message, GetType().Name, indexWithLogEntries);
        }

        /// <summary>
        /// Emits one Unit and completes when the connection's message stream completes; messages
        /// themselves are ignored. Each subscriber subscribes to ReceivedMessage anew.
        /// </summary>
        private static IObservable<Unit> LostConnection(IBluegigaDongleConnection connection)
        {
            return Observable.Create<Unit>(observer =>
                connection.ReceivedMessage.Subscribe(_ => { }, () =>
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                }));
        }
    }
}
