/*
 * Records a timeline of device readings for one ride and saves it as a gzipped JSON file.
 * InitializeForSingleRide must run first: it supplies the controller, store, ride clock and member
 * id, and drops any previous ride's data. Start then registers the devices already known and
 * follows later registrations, and Stop ends all subscriptions. Each registered device gets
 * per-feature subscriptions whose handlers append a snapshot entry to that device's DeviceInfo
 * list. All access to the two dictionaries goes through _syncRoot, and Write either serializes the
 * collected dictionary to the file store or hands it to a caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public class DeviceDataRecorder : IDeviceDataRecorder
    {
        /// <summary>
        /// Blob Container name
        /// </summary>
        public static readonly string Container = "devicedata";

        /// <summary>
        /// Guards _deviceInfo and _deviceSubscriptions; every handler, registration and write takes
        /// it, so no entry is appended while the dictionary is being serialized or handed to a
        /// writer.
        /// </summary>
        private readonly object _syncRoot = new object();

        private IFileStore _fileStore;
        private IDeviceController _deviceController;
        /// <summary>
        /// Ride clock sampled into each entry's RideTime, alongside Time, which comes from
        /// _totalStopwatch and counts only while the recorder is started.
        /// </summary>
        private Func<TimeSpan> _getRideRunningTime;

        private int _memberId;
        /// <summary>
        /// Replaced with a fresh, unstarted instance for each ride, so Time values restart at zero;
        /// Stop pauses it and a later Start resumes from the paused total.
        /// </summary>
        private Stopwatch _totalStopwatch;

        /// <summary>
        /// Collection of DeviceData over the Id of the Device.
        /// Id is unique, FriendlyId may not be.
        /// </summary>
        private readonly Dictionary<string, DeviceInfo> _deviceInfo = new Dictionary<string, DeviceInfo>();

        /// <summary>
        /// DeviceId => List of Subscriptions
        /// </summary>
        private readonly IDictionary<string, IList<IDisposable>> _deviceSubscriptions =
            new Dictionary<string, IList<IDisposable>>();

        /// <summary>
        /// Subscription to the controller's registration stream; created by Start and disposed by
        /// Stop and by InitializeForSingleRide.
        /// </summary>
        private IDisposable _deviceRegistrationChanged;

        /// <inheritdoc />
        public void InitializeForSingleRide(
            IDeviceController deviceController,
            IFileStore fileStore,
            Func<TimeSpan> getRideRunningTime,
            int memberId)
        {
            // Nulls are rejected up front because Start and the handlers call these members
            // without checks.
            _deviceController = deviceController ?? throw new ArgumentNullException(nameof(deviceController));
            _fileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));
            _getRideRunningTime = getRideRunningTime ?? throw new ArgumentNullException(nameof(getRideRunningTime));
            _memberId = memberId;

            _totalStopwatch?.Stop();
            _totalStopwatch = new Stopwatch();

            // Disposing the previous ride's registration stream first means RegistrationChanged no
            // longer feeds the dictionaries that are about to be cleared.
            _deviceRegistrationChanged?.Dispose();

            lock (_syncRoot)
            {
                // Subscriptions are disposed before _deviceInfo is cleared, because their handlers
                // index _deviceInfo by device id and would throw KeyNotFoundException on a missing
                // key.
                _deviceSubscriptions.Values.SelectMany(l => l).ForEach(sub => sub.Dispose());
                _deviceSubscriptions.Clear();

                _deviceInfo.Clear();
            }
        }

        /// <inheritdoc />
        public void Start()
        {
            // Requires InitializeForSingleRide to have run, since the stopwatch and controller are
            // only set there.
            _totalStopwatch.Start();

            // ToList takes a snapshot of the devices before registering them; a device that also
            // arrives through the registration stream is skipped the second time by the duplicate
            // check in RegisterDevice.
            foreach (var device in _deviceController.GetDevices<IDevice>().ToList())
            {
                RegisterDevice(device);
            }

            // Item2 is the device and Item3 its registered flag; events are moved onto
            // RxApp.MainThreadScheduler before being handled.
            _deviceRegistrationChanged = _deviceController
                .DeviceRegistrationChanged
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(t => RegistrationChanged(t.Item2, t.Item3));
        }

        /// <inheritdoc />
        public void Stop()
        {
            _totalStopwatch.Stop();

            // Only subscriptions are dropped; _deviceInfo keeps the recorded history, so a Write
            // after Stop still saves the whole ride.
            lock (_syncRoot)
            {
                // Dispose
                _deviceSubscriptions.Values.SelectMany(l => l).ForEach(sub => sub.Dispose());
                _deviceSubscriptions.Clear();
            }

            // Dispose
            _deviceRegistrationChanged.Dispose();
        }

        /// <inheritdoc />
        public void Write(string workoutRecordId)
        {
            // Failures in serializing or storing are logged through TrackingLastFileLogger and not
            // rethrown, so a caller cannot tell from this method whether the file was written.
            try
            {
                lock (_syncRoot)
                {
                    // Null properties are left out and the output is compact; the top-level JSON
                    // object is keyed by device Id.
                    var data = JsonConvert.SerializeObject(_deviceInfo, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        Formatting = Formatting.None
                    });

                    // The name joins member id, workout record id and the current UTC tick count,
                    // e.g. member 42 and record "abc" give 42_abc_<ticks>.json.gz, so repeated
                    // writes for the same workout get distinct names.
                    _fileStore.WriteGZip(new FileId(Container, $"{_memberId}_{workoutRecordId}_{DateTime.UtcNow.Ticks}.json.gz"), data, true);
                }
            }
            catch (Exception e)
            {
                TrackingLastFileLogger.Log(e.ToString(), GetType().Name);
            }
        }

        /// <inheritdoc />
        public void Write(Action<IReadOnlyDictionary<string, DeviceInfo>> writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // The writer receives the live dictionary, not a copy, and the call is made while
            // holding _syncRoot.
            lock (_syncRoot)
            {
                // Device handlers on other threads wait for the lock until the writer returns.
                writer.Invoke(_deviceInfo);
            }
        }

        private void RegistrationChanged(IDevice device, bool isRegistered)
        {
            if (isRegistered)
            {
                RegisterDevice(device);
            }
            else
            {
                UnRegisterDevice(device);
            }
        }

        private void RegisterDevice(IDevice device)
        {
            lock (_syncRoot)
            {
                // Devices with no Id are not recorded, and a device that is already subscribed is
                // skipped, so repeated registration events don't double its subscriptions or
                // entries.
                if (string.IsNullOrEmpty(device.Id) || _deviceSubscriptions.ContainsKey(device.Id))
                    return;

                // A device that was unregistered and comes back keeps its existing DeviceInfo and
                // history; no new Initial entry is added, and its next entries continue from its
                // last one.
                if (!_deviceInfo.ContainsKey(device.Id))
                {
                    var deviceData = new DeviceInfo
                    {
                        Id = device.Id,
                        FriendlyId = device.FriendlyId,
                        Name = device.Name,
                        DeviceType = device.GetType().Name,
                        Category = device.DeviceInformation.DeviceCategory,
                        DeviceData = new List<DeviceData>()
                    };

                    // The Initial entry is the base that every later event copies from, so the
                    // handlers' Last() call always finds an entry.
                    deviceData.DeviceData.Add(new DeviceData
                    {
                        Id = device.Id,
                        Time = _totalStopwatch.Elapsed,
                        RideTime = _getRideRunningTime(),
                        ChangeType = DeviceChangeType.Initial,
                        State = device.State
                    });

                    _deviceInfo.Add(device.Id, deviceData);
                }

                // State and signal strength are followed for every device and the rest depend on
                // what the device supports; one device can match several interfaces, e.g. a
                // trainer that is also a power and cadence device gets all three of those
                // subscriptions.
                var subs = new List<IDisposable>();

                subs.Add(SubscribeState(device));
                subs.Add(SubscribeRssi(device));

                if (device.SupportsBatteryLevel)
                    subs.Add(SubscribeBattery(device));

                if (device is IPowerDevice)
                    subs.Add(SubscribePower(device as IPowerDevice));

                if (device is ICadenceDevice)
                    subs.Add(SubscribeCadence(device as ICadenceDevice));

                if (device is ISpeedDevice)
                    subs.Add(SubscribeSpeed(device as ISpeedDevice));

                if (device is IHeartRateDevice)
                    subs.Add(SubscribeHeartRate(device as IHeartRateDevice));

                if (device is ITrainerDevice)
                    subs.Add(SubscribeTrainerMode(device as ITrainerDevice));

                // The Id is added as a key only after all subscriptions are made; this key is what
                // later marks the device as registered.
                _deviceSubscriptions.Add(device.Id, subs);
            }
        }

        private void UnRegisterDevice(IDevice device)
        {
            lock (_syncRoot)
            {
                // Unknown or already unregistered devices are ignored.
                if (!_deviceSubscriptions.ContainsKey(device.Id))
                    return;

                // Only subscriptions are removed; the device's DeviceInfo stays, so its readings
                // are still written at the end of the ride.
                _deviceSubscriptions[device.Id].ForEach(sub => sub.Dispose());
                _deviceSubscriptions.Remove(device.Id);
            }
        }

        /// <summary>
        /// Each Subscribe handler follows the same pattern: under the lock it takes Copy() of the
        /// device's last entry, sets one field and the ChangeType, stamps both clocks and appends
        /// it. Each entry thus carries forward the other latest values, e.g. after power 200 and
        /// then cadence 90, the cadence entry still shows power 200.
        /// </summary>
        private IDisposable SubscribeState(IDevice device)
        {
            return device
                .DeviceStateChanged
                .Subscribe(d =>
                {
                    lock (_syncRoot)
                    {
                        // The entry exists because RegisterDevice adds it before subscribing, and
                        // only InitializeForSingleRide removes it, after the subscriptions are
                        // disposed.
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        last.State = d.State;
                        last.ChangeType = DeviceChangeType.State;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }

        private IDisposable SubscribeRssi(IDevice device)
        {
            return device
                .SignalStrength
                .Subscribe(rssi =>
                {
                    lock (_syncRoot)
                    {
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        last.Rssi = rssi;
                        last.ChangeType = DeviceChangeType.Rssi;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }

        private IDisposable SubscribeBattery(IDevice device)
        {
            return device
                .BatteryLevel
                .Subscribe(battery =>
                {
                    lock (_syncRoot)
                    {
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        last.Battery = battery;
                        last.ChangeType = DeviceChangeType.Battery;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }

        private IDisposable SubscribePower(IPowerDevice device)
        {
            return device
                .PowerUpdated
                .Subscribe(update =>
                {
                    lock (_syncRoot)
                    {
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        // Only update.Value is recorded from the power update.
                        last.Power = update.Value;
                        last.ChangeType = DeviceChangeType.Power;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }

        private IDisposable SubscribeCadence(ICadenceDevice device)
        {
            return device
                .CadenceUpdated
                .Subscribe(update =>
                {
                    lock (_syncRoot)
                    {
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        last.Cadence = update.Value;
                        last.ChangeType = DeviceChangeType.Cadence;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }

        private IDisposable SubscribeSpeed(ISpeedDevice device)
        {
            return device
                .SpeedUpdated
                .Subscribe(update =>
                {
                    lock (_syncRoot)
                    {
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        last.Speed = update.Value;
                        last.ChangeType = DeviceChangeType.Speed;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }

        private IDisposable SubscribeHeartRate(IHeartRateDevice device)
        {
            return device
                .HeartRateUpdated
                .Subscribe(update =>
                {
                    lock (_syncRoot)
                    {
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        last.HeartRate = update.Value;
                        last.ChangeType = DeviceChangeType.HeartRate;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }

        private IDisposable SubscribeTrainerMode(ITrainerDevice device)
        {
            return device
                .TrainerModeChanged
                .Where(model => model != null)
                .Subscribe(mode =>
                {
                    lock (_syncRoot)
                    {
                        var info = _deviceInfo[device.Id];

                        var last = info.DeviceData.Last().Copy();

                        // TrainerModeValue is set by the checks below; if none of them match, it
                        // keeps the previous entry's value.
                        last.TrainerMode = mode.Mode;

                        // The checks are not exclusive: a mode implementing more than one of these
                        // interfaces ends with the value from the last matching check, so
                        // IStandardMode takes precedence over IResistanceMode and IErgMode.
                        if (mode is IErgMode erg)
                        {
                            last.TrainerModeValue = erg.Power;
                        }

                        if (mode is IResistanceMode resistance)
                        {
                            last.TrainerModeValue = resistance.Scale;
                        }

                        if (mode is IStandardMode standard)
                        {
                            last.TrainerModeValue = (int)standard.Level;
                        }

                        last.ChangeType = DeviceChangeType.TrainerMode;
                        last.Time = _totalStopwatch.Elapsed;
                        last.RideTime = _getRideRunningTime();

                        info.DeviceData.Add(last);
                    }
                });
        }
    }
}
