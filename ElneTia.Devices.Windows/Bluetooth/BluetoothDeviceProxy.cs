/*
 * Manages one Windows Bluetooth LE device, identified by its 64-bit address, for an
 * AbstractBluetoothDevice: it opens the native device, finds its GATT services and matching
 * characteristics, and reports the outcome back to that device. ConnectDevice fetches the native
 * device, then ConnectDeviceServices finds services, connects characteristics and either reports
 * success or tears down and disconnects. Services and connectors share the _disposables map, and
 * ClearCharacteristicsAndServices empties it and cancels any connect in progress. Advertising
 * sightings (DeviceSeen), a 15 s silence timer and native status events drive reconnects,
 * silent-device reports and lost-device decisions.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.TrackedActions;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Newtonsoft.Json;
using SilentDevice = ElneTia.Shared.Services.TrackedActions.SilentDevice;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public class BluetoothDeviceProxy : IDisposable
    {
        /// <summary>
        /// Created fresh for each connect pass in ConnectDevice and cancelled by
        /// ClearCharacteristicsAndServices, so a teardown stops service and characteristic loops
        /// that are still running.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly ulong _deviceAddress;
        private readonly IBluetoothRecorder _recorder;
        private readonly IActionTracker _actionTracker;
        private BluetoothLEDevice _nativeDevice;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Last receive time reported by any characteristic connector; null until data arrives and
        /// reset whenever the device leaves the Connected state.
        /// </summary>
        private DateTime? _lastRecvData;

        private AbstractBluetoothDevice Device { get; set; }

        #region [ IDisposable self contained management ]

        /// <summary>
        /// Holds both GattDeviceService objects, keyed by service Guid, and CharacteristicConnector
        /// objects, keyed by characteristic Guid, so one clear disposes everything a connect pass
        /// opened.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IDisposable> _disposables = new ConcurrentDictionary<Guid, IDisposable>();
        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();
        /// <summary>
        /// Starts at construction time and is refreshed by advertising sightings and by each
        /// service connected, feeding the 20 s check in ShouldBeLost.
        /// </summary>
        public DateTime LastSeen { get; private set; } = DateTime.UtcNow;

        #endregion

        /// <summary>
        /// Guarded by _sync so only one FromIdAsync fetch runs at a time; the disconnect methods
        /// reset it so a later connect is not blocked.
        /// </summary>
        private bool _connectingNativeDevice;

        private readonly object _sync = new object();

        public BluetoothDeviceProxy(ulong deviceAddress, AdvertisingData advertisingData, IBluetoothRecorder recorder, IActionTracker actionTracker)
        {
            AdvertisingData = advertisingData ?? throw new ArgumentNullException(nameof(advertisingData));
            _recorder = recorder ?? throw new ArgumentNullException(nameof(recorder));
            _actionTracker = actionTracker;
            _deviceAddress = deviceAddress;
        }

        #region [ Properties ]

        public AdvertisingData AdvertisingData { get; }

        public bool IsLost { get; private set; }

        /// <summary>
        /// Timer callback, every 15 s while connected. Example: last data at 12:00:00, check at
        /// 12:00:20 gives a cutoff of 12:00:05, which is not earlier than 12:00:00, so a
        /// SilentDevice action is tracked. Nothing happens until some data has been received.
        /// </summary>
        private void CheckIfDeviceActive(object c)
        {
            if (Device?.State == DeviceState.Connected && _lastRecvData.HasValue)
            {
                var isInActive = DateTime.UtcNow;
                isInActive = isInActive.AddSeconds(-15);
                if (isInActive >= _lastRecvData)
                    _actionTracker?.Track(new SilentDevice(GetDeviceInfo()));
            }
        }

        /// <summary>
        /// Builds a small JSON object of Id, Network and Name for tracked actions; each field is
        /// null when no device is registered.
        /// </summary>
        private string GetDeviceInfo()
        {
            return JsonConvert.SerializeObject(new
            {
                Id = Device?.Id,
                Network = Device?.Network,
                DeviceName = Device?.Name
            });
        }

        /// <summary>
        /// True only when no advertising was seen for over 20 s, the proxy is not already marked
        /// lost, the device state shows no intent to connect (a null Device counts as no intent),
        /// and the native device is absent or reports Disconnected. Example: LastSeen 25 s ago,
        /// IsLost false, native device null gives true.
        /// </summary>
        public bool ShouldBeLost
        {
            get
            {
                var timeoutTime = DateTime.UtcNow.AddSeconds(-20);

                // the device has to have only lost the advertising data for a timeout period
                var deviceLostAdvertising = LastSeen < timeoutTime;

                if (deviceLostAdvertising && !IsLost)
                {
                    // as well as meet at least one of these criteria for disconnected state.
                    var isNotInConnectingState = Device?.State.ShowsUserIntentToConnect() != true;

                    if (isNotInConnectingState)
                        return _nativeDevice == null || _nativeDevice.ConnectionStatus == BluetoothConnectionStatus.Disconnected;
                }

                return false;
            }
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Disposes connectors before the remaining entries (the services), then empties the map
        /// and drops the native device, so the next ConnectDevice must fetch a new one. Any failure
        /// is logged and rethrown to the caller.
        /// </summary>
        private void ClearCharacteristicsAndServices()
        {
            try
            {
                // Cancelling first makes running connect loops see cancellation instead of working
                // against objects being disposed here.
                _cts?.Cancel();
                WriteLog($"Clearing [{Device?.Name}] {_disposables?.Values.Count(c => c is CharacteristicConnector)} characteristics", methodName: nameof(ClearCharacteristicsAndServices));

                _disposables
                    ?.Values
                    ?.Where(c => c is CharacteristicConnector)
                    ?.ForEach(c => c?.Dispose());

                _disposables
                    ?.Values
                    ?.Where(v => !(v is CharacteristicConnector))
                    ?.ForEach(c => c?.Dispose());

                _disposables?.Clear();

                _nativeDevice?.Dispose();
                _nativeDevice = null;
            }
            catch (Exception ex)
            {
                WriteLog("Error while clearing characteristics and services", ex, nameof(ClearCharacteristicsAndServices));
                throw;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and exceptions thrown after the first await are
        /// not returned to them. With no native device it fetches one through a device selector; a
        /// second call during that fetch returns at once. With a native device present it clears
        /// everything and refetches by address before connecting services.
        /// </summary>
        public async void ConnectDevice()
        {
            // connecting from platform
            if (_nativeDevice == null)
            {
                lock (_sync)
                {
                    if (_connectingNativeDevice)
                    {
                        return;
                    }
                    else
                    {
                        _connectingNativeDevice = true;
                    }
                }

                WriteLog("Connecting to FromIdAsync", methodName: nameof(ConnectDevice));
                try
                {
                    // If the fetch throws or returns null, the service step below still runs and
                    // fails its null check, which reports a disconnect to the device.
                    _nativeDevice = await BluetoothLEDevice.FromIdAsync(BluetoothLEDevice.GetDeviceSelectorFromBluetoothAddress(_deviceAddress)).AsTask();
                    if (_nativeDevice != null)
                        _nativeDevice.ConnectionStatusChanged += NativeDeviceConnectionStatusChanged;
                }
                catch (Exception ex)
                {
                    WriteLog("Error while fetching native device", ex, nameof(ConnectDevice));
                }

                lock (_sync)
                {
                    _connectingNativeDevice = false;
                }
            }
            else
            {
                ClearCharacteristicsAndServices();
                // ClearCharacteristicsAndServices has just set _nativeDevice to null, so this
                // always performs a fresh fetch.
                _nativeDevice = _nativeDevice ?? await BluetoothLEDevice.FromBluetoothAddressAsync(_deviceAddress);

                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                // Retries while the lookup returns null, for up to 60 s; the lifetime check after
                // each attempt stops the loop once the proxy is disposed.
                while (_nativeDevice == null && sw.Elapsed <= TimeSpan.FromSeconds(60))
                {
                    WriteLog($"Fetching device took longer than 60s, trying again", methodName: nameof(ConnectDevice));
                    _nativeDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(_deviceAddress);
                    _lifetimeManager?.ThrowIfDisposed();
                }

                if (_nativeDevice != null)
                {
                    // Removing before adding keeps exactly one handler on this instance even if it
                    // was attached earlier.
                    _nativeDevice.ConnectionStatusChanged -= NativeDeviceConnectionStatusChanged;
                    _nativeDevice.ConnectionStatusChanged += NativeDeviceConnectionStatusChanged;
                }
            }

            _cts = new CancellationTokenSource();
            await ConnectDeviceServices(_cts);
        }

        /// <summary>
        /// Connects every characteristic the device model lists under this service UUID, matching
        /// each to the native characteristic with the same Guid. Ones already in _disposables are
        /// skipped, so a repeated pass adds only missing ones. A missing optional characteristic is
        /// silently skipped; a missing required one is only logged here and is rejected later by
        /// ConnectDeviceServicesInternal. Exceptions are logged per characteristic and the loop
        /// goes on.
        /// </summary>
        private async Task ConnectDeviceCharacteristics(GattDeviceService service, ServiceUuid serviceUuid, CancellationTokenSource cts)
        {
            if (cts?.IsCancellationRequested == true || service?.Session?.SessionStatus == GattSessionStatus.Closed)
            {
                this.WriteLog($"Cancellation requested while connecting characteristics [{serviceUuid.IdGuid}]", methodName: nameof(ConnectDeviceCharacteristics));
                return;
            }

            GattCharacteristicsResult characteristicResult = await service.GetCharacteristicsAsync();

            if (characteristicResult.Status != GattCommunicationStatus.Success)
            {
                this.WriteLog($"Error getting characteristics for service uuid [{serviceUuid.IdGuid}]", methodName: nameof(ConnectDeviceCharacteristics));
                return;
            }

            this.WriteLog($"Found {characteristicResult.Characteristics.Count} characteristics for service uuid '{serviceUuid.IdGuid}'", methodName: nameof(ConnectDeviceCharacteristics));

            var characteristics = Device.AllCharacteristics.Where(c => c.ServiceUuid.SequenceEqual(serviceUuid.IdByteArray));
            foreach (var c in characteristics)
            {
                var trCharGuid = c.Uuid.ConvertElneTiaCharacteristicBytesToGuid();
                if (cts?.IsCancellationRequested == true)
                {
                    this.WriteLog($"Cancellation requested while connecting characteristics [{serviceUuid.IdGuid}] [{trCharGuid.ToString()}]", methodName: nameof(ConnectDeviceCharacteristics));
                    return;
                }
                if (_disposables.ContainsKey(trCharGuid))
                    continue;

                try
                {
                    var char0 = characteristicResult.Characteristics.FirstOrDefault(gc => gc.Uuid == trCharGuid);
                    if (char0 != null)
                    {
                        var characteristicConnector = new CharacteristicConnector(_deviceAddress, c, char0, _recorder);
                        // Every connector pushes its receive times into the shared _lastRecvData;
                        // the subscription is tied to the proxy lifetime, not to the connector.
                        characteristicConnector.LastRecvData.Subscribe(ls =>
                        {
                            _lastRecvData = ls;
                        }).RegisterWith(_lifetimeManager);

                        // Rechecked after the connector is built, because a teardown may have run
                        // during earlier awaits.
                        if (_nativeDevice != null && cts?.IsCancellationRequested != true && service?.Session?.SessionStatus != GattSessionStatus.Closed)
                        {
                            var characteristicInitialized = await characteristicConnector.Initialize();

                            if (characteristicInitialized)
                            {
                                // Only initialized connectors are stored, so the
                                // required-characteristic check counts only working ones.
                                _disposables.TryAdd(trCharGuid, characteristicConnector);
                            }
                            else
                            {
                                this.WriteLog($"Failed to track char uuid '{char0?.Uuid}'", methodName: nameof(ConnectDeviceCharacteristics));
                                characteristicConnector.Dispose();
                            }
                            continue;
                        }
                        else
                        {
                            this.WriteLog($"Cancellation requested while connecting characteristics", methodName: nameof(ConnectDeviceCharacteristics));
                            characteristicConnector.Dispose();
                            return;
                        }
                    }
                    else
                    {
                        if (!c.IsOptional)
                        {
                            var discoveredchars = characteristicResult?.Characteristics?.Select(ch => $"[{ch?.Uuid}]")?.ToArray();
                            this.WriteLog($"For serviceUUID [{serviceUuid.IdGuid}], did not find characteristic [{trCharGuid}] in available ({string.Join(", ", discoveredchars)}).", methodName: nameof(ConnectDeviceCharacteristics));
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.WriteLog($"Exception while trying to connect to characteristic '{trCharGuid}'", ex, nameof(ConnectDeviceCharacteristics));
                }
            }
        }

        /// <summary>
        /// Success notifies the device it is connected; any failure tears everything down and
        /// disconnects the device, so a partial connection is never left in place.
        /// </summary>
        private async Task ConnectDeviceServices(CancellationTokenSource cts)
        {
            if (await ConnectDeviceServicesInternal(cts))
            {
                Device.OnDeviceConnected();
            }
            else
            {
                ClearCharacteristicsAndServices();
                Device.Disconnect();
            }
        }

        /// <summary>
        /// Returns true only when services were read, every known service present was connected,
        /// and every non-optional characteristic has a stored connector. Any exception, including
        /// cancellation of the retry delay, is logged and gives false.
        /// </summary>
        private async Task<bool> ConnectDeviceServicesInternal(CancellationTokenSource cts)
        {
            try
            {
                if (Device == null || _nativeDevice == null)
                {
                    WriteLog($"Device is null: {Device}, NativeDevice is null: {_nativeDevice == null}", methodName: nameof(ConnectDeviceServicesInternal));
                    return false;
                }

                if (cts.IsCancellationRequested)
                {
                    WriteLog("Cancellation requested while connecting characteristics", methodName: nameof(ConnectDeviceServicesInternal));
                    return false;
                }

                GattDeviceServicesResult servicesResult = null;

                // Up to five attempts: tryi is 0..4 before increment, so attempts 1 to 5. After
                // each failed attempt it waits 1000 ms, cancellable through the token.
                var tryi = 0;
                while (tryi++ < 5 && (servicesResult == null || servicesResult.Status != GattCommunicationStatus.Success))
                {
                    if (_cts.IsCancellationRequested)
                        break;

                    Record(ActionType.Start, SharedBluetoothActionType.NativeWindowsGetGattServices);
                    WriteLog($"ConnectDeviceServicesInternal [{Device?.Id}] [{Device?.Name}] - getting services, attempt: {tryi}", methodName: nameof(ConnectDeviceServicesInternal));
                    // Uncached mode queries the device itself rather than using stored GATT
                    // results.
                    servicesResult = await _nativeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                    WriteLog($"ConnectDeviceServicesInternal [{Device?.Id}]  [{Device?.Name}], resultStatus: {servicesResult?.Status} - got {servicesResult?.Services?.Count ?? 0} services", methodName: nameof(ConnectDeviceServicesInternal));
                    Record(ActionType.End, SharedBluetoothActionType.NativeWindowsGetGattServicesResult, servicesResult);

                    if (servicesResult == null || servicesResult.Status != GattCommunicationStatus.Success)
                        await Task.Delay(1000, cts.Token);
                }

                if (servicesResult?.Status == GattCommunicationStatus.Success)
                {
                    // Walks only the known service definitions that the device actually exposes,
                    // in the order ServiceUuids lists them.
                    foreach (var service in ServiceUuids.Services.Where(s => servicesResult.Services.Any(ss => s.IdGuid == ss.Uuid)))
                    {
                        if (_nativeDevice == null || cts.IsCancellationRequested)
                        {
                            WriteLog("Cancellation requested while connecting characteristics", methodName: nameof(ConnectDeviceServicesInternal));
                            return false;
                        }

                        var ser = servicesResult.Services?.FirstOrDefault(s => s.Uuid == service.IdGuid);

                        if (ser == null)
                        {
                            WriteLog($"Could not find valid GattService", methodName: nameof(ConnectDeviceServicesInternal));
                            return false;
                        }

                        // Stored before its characteristics are connected, so a teardown during
                        // that step still disposes the service.
                        _disposables.TryAdd(service.IdGuid, ser);
                        await ConnectDeviceCharacteristics(ser, service, cts);
                        LastSeen = DateTime.UtcNow;
                    }
                }
                else
                {
                    WriteLog("Could not get services from device", methodName: nameof(ConnectDeviceServicesInternal));
                    return false;
                }

                if (cts.IsCancellationRequested)
                {
                    WriteLog("Cancellation requested while connecting characteristics", methodName: nameof(ConnectDeviceServicesInternal));
                    return false;
                }

                // A required characteristic counts as connected only if some stored connector
                // holds that same characteristic object; one name per missing type is logged.
                var requiredCharacteristics = Device.AllCharacteristics.Where(c => !c.IsOptional).ToArray();
                var connectedCharacteristicConnectors = _disposables.Values.OfType<CharacteristicConnector>().Select(c => c.ElneTiaCharacteristic).ToArray();
                var didNotFind = requiredCharacteristics.Where(required => !connectedCharacteristicConnectors.Contains(required)).ToArray();

                if (didNotFind.Length > 0)
                {
                    WriteLog(@"Did not find required characteristics: " + string.Join(", ", didNotFind.Select(c => c.GetType().Name)), methodName: nameof(ConnectDeviceServicesInternal));
                    return false;
                }

                // Optional characteristics without a connector are marked unavailable so the
                // device model does not expect data from them.
                Device.AllCharacteristics
                    .Where(c => c.IsOptional)
                    .Where(optional => !connectedCharacteristicConnectors.Contains(optional))
                    .ForEach(c => c?.SetUnavailable());

                return true;
            }
            catch (Exception ex)
            {
                WriteLog("Error seen while connecting device", ex, nameof(ConnectDeviceServicesInternal));
                return false;
            }
        }

        /// <summary>
        /// Called on each advertising sighting: refreshes LastSeen, clears IsLost and forwards the
        /// RSSI. Convert.ToSByte throws OverflowException for values outside -128..127. A device in
        /// ConnectionLost is moved to connecting and reconnected.
        /// </summary>
        public void DeviceSeen(short rssi)
        {
            LastSeen = DateTime.UtcNow;
            IsLost = false;
            AdvertisingData.Rssi = Convert.ToSByte(rssi);
            Device?.NotifyRssiDataReceived(rssi);

            if (Device?.State == DeviceState.ConnectionLost)
            {
                WriteLog("Reconnecting lost device", methodName: nameof(DeviceSeen));
                Device.OnDeviceConnecting();
                ConnectDevice();
            }
        }

        /// <summary>
        /// Used when the adapter is gone: marks the proxy lost, which makes ShouldBeLost return
        /// false until the next sighting, disconnects the device and releases native resources.
        /// </summary>
        public void DisconnectDeviceBluetoothUnavailable()
        {
            WriteLog($"Bluetooth unavailable device disconnection {Device?.Id}, {Device?.Name}", methodName: nameof(DisconnectDeviceBluetoothUnavailable));
            lock (_sync)
            {
                _connectingNativeDevice = false;
            }
            IsLost = true;
            Device?.Disconnect();
            ClearCharacteristicsAndServices();
        }

        /// <summary>
        /// Unlike the Bluetooth-unavailable path, it does not set IsLost, and it calls
        /// OnDisconnected on a device that must already be registered.
        /// </summary>
        public void DisconnectDeviceUserRequested()
        {
            WriteLog($"User requested device disconnection {Device?.Id}, {Device?.Name}", methodName: nameof(DisconnectDeviceUserRequested));
            lock (_sync)
            {
                _connectingNativeDevice = false;
            }
            ClearCharacteristicsAndServices();
            Device.OnDisconnected();
        }

        /// <summary>
        /// Ends lifetime-bound subscriptions first so connector and state callbacks stop before the
        /// connectors and native device are released.
        /// </summary>
        public void Dispose()
        {
            _lifetimeManager.Dispose();
            ClearCharacteristicsAndServices();
            _nativeDevice?.Dispose();
            _nativeDevice = null;
        }

        /// <summary>
        /// Events from any instance other than the cached native device are ignored, so a replaced
        /// instance cannot tear down the current connection. A Disconnected status reports an
        /// unexpected disconnect and clears all resources.
        /// </summary>
        private void NativeDeviceConnectionStatusChanged(BluetoothLEDevice device, object args)
        {
            WriteLog($"NativeDeviceConnectionStatusChanged, Current Device state: {Device?.State}, new native device state: {device?.ConnectionStatus}, Cached native device: {_nativeDevice?.GetHashCode()}, Notifying device: {device?.GetHashCode()}, Notifying is same as cached: {_nativeDevice == device}", methodName: nameof(NativeDeviceConnectionStatusChanged));
            if (_nativeDevice == device)
            {
                if (_nativeDevice?.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
                {
                    Device.OnDeviceDisconnected(true);
                    ClearCharacteristicsAndServices();
                }
            }
        }

        /// <summary>
        /// Must be called before connecting, since the connect paths dereference Device. Starts the
        /// 15 s silence timer if the device is already connected.
        /// </summary>
        public void RegisterDevice(AbstractBluetoothDevice device)
        {
            Device = device;
            if (device.State == DeviceState.Connected)
            {
                _timer = new System.Threading.Timer(CheckIfDeviceActive, null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
            }

            // Connected with no timer starts one. Any other notification, including Connected
            // while a timer exists, stops the timer and clears the last receive time, so stale
            // data cannot cause a silent-device report later.
            Device.DeviceStateChanged.Subscribe(d =>
            {
                if (d.State == DeviceState.Connected && _timer == null)
                    _timer = new System.Threading.Timer(CheckIfDeviceActive, null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
                else
                {
                    _timer?.Dispose();
                    _timer = null;
                    _lastRecvData = null;
                }
            }).RegisterWith(_lifetimeManager);
        }

        /// <summary>
        /// Each log line carries the native connection status and the exception text, if any, after
        /// the message.
        /// </summary>
        public void WriteLog(string message, Exception ex = null, [CallerMemberName] string methodName = "")
        {
            TrackingLastFileLogger.Log($"{message}. ConnectionStatus:{_nativeDevice?.ConnectionStatus} {ex}", methodName);
        }

        /// <summary>
        /// Recording failures are swallowed so diagnostics can never break a connect pass. A null
        /// or unsuccessful result is recorded as Failure; service UUIDs, protocol error and status
        /// are added only when a result exists.
        /// </summary>
        private void Record(ActionType at, SharedBluetoothActionType bat, GattDeviceServicesResult result = null)
        {
            try
            {
                var brEvent = new WindowsBluetoothRecordedEvent
                {
                    ActionType = at,
                    BluetoothActionType = bat,
                    DeviceId = _deviceAddress.ToString(),
                    BluetoothActionResult = (result != null && result.Status == GattCommunicationStatus.Success) ? BluetoothActionResult.Success : BluetoothActionResult.Failure
                };
                if (result != null)
                {
                    brEvent.Services = result.Services.Select(s => s.Uuid.ToByteArray()).ToArray();
                    brEvent.ProtocolError = result.ProtocolError;
                    brEvent.GattCommunicationStatus = result.Status;
                }

                _recorder.Record(brEvent);
            }
            catch { }
        }
        #endregion
    }
}
