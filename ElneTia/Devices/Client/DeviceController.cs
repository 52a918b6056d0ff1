/*
 * Collects readings pushed by registered devices and republishes them as filtered streams, while
 * deciding which resistance mode a smart trainer should run in. Cadence, heart-rate, power and
 * speed updates each enter their own subject. Each is then serialized, moved onto the shared
 * event-looper scheduler, filtered and published as a hot observable built once in the
 * constructor. Pedal-dynamics readings go to an aggregator instead. The power stream maintains
 * last-power state that the minimum-erg fallback, tilt and power-match logic read, and a
 * lock-protected device list backs the registration, capability and settings methods.
 */
namespace ElneTia.Devices.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using ElneTia.Extensions;
    using ElneTia.Interfaces;
    using ElneTia.Interfaces.Attributes;
    using Interfaces;
    using Interfaces.Devices;
    using Interfaces.Enum;
    using Newtonsoft.Json;
    using TrainerModes;
    using Interfaces.WellKnown;

    /// <summary>
    /// Shared state: _devices is guarded by locking the list itself, trainer-mode swaps run under
    /// the static SyncLock, and the power subscription made in the constructor writes _lastPower
    /// and the zero-power start time that other members read.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DeviceController : IDeviceController
    {

        /// <summary>
        /// used to prevent some concurrency issues during trainer mode updates
        /// </summary>
        private static readonly object SyncLock = new object();
        /// <summary>
        /// Last power reading seen on PowerUpdated, with a null value stored as 0; the minimum-erg
        /// check, tilt updates and automatic power matching all read it.
        /// </summary>
        private int _lastPower;

        /// <summary>
        /// This list protects undesirable changes to device list
        /// </summary>
        private readonly List<IDevice> _devices = new List<IDevice>();

        /// <summary>
        /// Raw entry point for cadence updates from SendDeviceCadenceUpdate; consumers subscribe to
        /// CadenceUpdated, the filtered and scheduled stream built from this subject. The
        /// heart-rate, power and speed subjects below follow the same pattern.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceSubject =
            new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        /// <summary>
        /// Records trainer-mode changes and minimum-erg transitions under this class's type name;
        /// active-device changes are logged through TrackingLastFileLogger instead.
        /// </summary>
        private readonly FileLogWriter _logWriter;
        private readonly ISubject<IDeviceUpdate<IHeartRateDevice, int?>> _heartRateSubject =
            new Subject<IDeviceUpdate<IHeartRateDevice, int?>>();

        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerSubject =
            new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedSubject =
            new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        /// <summary>
        /// Internal so code in the same assembly can raise play, pause and intensity requests;
        /// outside callers only see the read-only observables such as PlayRequested.
        /// </summary>
        internal readonly ISubject<Unit> PlayPauseToggleRequestedSubject = new Subject<Unit>();
        internal readonly ISubject<Unit> PlayRequestedSubject = new Subject<Unit>();
        internal readonly ISubject<Unit> PauseRequestedSubject = new Subject<Unit>();
        internal readonly ISubject<int> IntensityChangeRequestedSubject = new Subject<int>();

        /// <summary>
        /// Each event carries this controller, the device, and true for a registration or false for
        /// a deregistration.
        /// </summary>
        private readonly ISubject<Tuple<IDeviceController, IDevice, bool>> _deviceRegistrationChanged =
            new Subject<Tuple<IDeviceController, IDevice, bool>>();

        /// <summary>
        /// Raised by the IsSpindownCalibrating setter only when the flag actually changes.
        /// </summary>
        private readonly Subject<bool> _isSpindownCalibratingChanged = new Subject<bool>();

        private readonly IPowerMatchHelper _matchHelper;
        private readonly ITimeProvider _timeProvider;

        private bool _isSpindownCalibrating;
        private ITrainerMode _trainerMode;
        /// <summary>
        /// Remembered so devices registered later start with the last circumference passed to
        /// SetWheelCircumference, not only those present when it was set.
        /// </summary>
        private double _wheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;

        private readonly
            ISubject<ITrainerMode> _trainerModeChanged =
                new Subject<ITrainerMode>();

        private readonly ISubject<double> _tiltChanged = new Subject<double>();

        private readonly ISubject<Unit> _doInitializeTilt = new Subject<Unit>();

        private readonly IDeviceScheduler _deviceScheduler;

        /// <summary>
        /// Subclasses can override this to false to turn off trainer-mode handling: TrainerMode
        /// then reads null, writes are ignored and the speed-driven minimum-erg subscription is
        /// never made. The constructor reads it, so an override must return a value that does not
        /// depend on state set in the derived constructor.
        /// </summary>
        protected virtual bool _enableTrainerModeHandling => true;

        /// <summary>
        /// Time at which a minimum-erg mode may be lifted; DateTime.MinValue means the restore
        /// timer has not started since minimum-erg mode was last entered.
        /// </summary>
        private DateTime _minimumErgModeEndTime;
        /// <summary>
        /// Moment power first dropped to zero in the current run of zero readings; null while the
        /// latest power is positive.
        /// </summary>
        private DateTime? _lastPowerHasBeen0Since;
        /// <summary>
        /// Counts consecutive requests for the mode already active; UpdateTrainerMode lets one
        /// through after ten are dropped and resets it to 0 when a mode is published.
        /// </summary>
        private uint _trainerModeSameCount = 0;

        /// <summary>
        /// Builds every public reading stream once. The filters receive this controller before the
        /// streams that use them exist, and the trainer-mode subscriptions are made only when
        /// trainer-mode handling is enabled.
        /// </summary>
        public DeviceController(ICadenceUpdateFilter cadenceFilter, IHeartRateUpdateFilter heartRateFilter,
            ISpeedUpdateFilter speedFilter, IPowerUpdateFilter powerFilter, IPowerMatchHelper powerMatchHelper,
            ISpeedSpikeFilter spikeFilter, IFileLogger fileLogger, ITrainerModeManager trainerModeManager,
            ITimeProvider timeProvider, IDeviceScheduler deviceScheduler)
        {
            if (cadenceFilter == null)
            {
                throw new ArgumentNullException(nameof(cadenceFilter));
            }

            if (heartRateFilter == null)
            {
                throw new ArgumentNullException(nameof(heartRateFilter));
            }

            if (speedFilter == null)
            {
                throw new ArgumentNullException(nameof(speedFilter));
            }

            if (powerFilter == null)
            {
                throw new ArgumentNullException(nameof(powerFilter));
            }

            if (powerMatchHelper == null)
            {
                throw new ArgumentNullException(nameof(powerMatchHelper));
            }

            if (spikeFilter == null)
            {
                throw new ArgumentNullException(nameof(spikeFilter));
            }

            if (fileLogger == null) {
                throw new ArgumentNullException(nameof(fileLogger));
            }

            if (trainerModeManager == null)
            {
                throw new ArgumentNullException(nameof(trainerModeManager));
            }

            if (timeProvider == null) {
                throw new ArgumentNullException(nameof(timeProvider));
            }

            TrainerModeManager = trainerModeManager;
            cadenceFilter.Initialize(this);
            heartRateFilter.Initialize(this);
            powerFilter.Initialize(this);
            speedFilter.Initialize(this);

            _logWriter = new FileLogWriter(fileLogger, GetType().Name);

            this._matchHelper = powerMatchHelper;
            this._timeProvider = timeProvider;
            this._deviceScheduler = deviceScheduler;
            // Synchronize serializes OnNext calls arriving from different device threads,
            // ObserveOn hands them to the shared event-looper scheduler, and Where drops updates
            // the filter rejects. Publish plus an immediate Connect shares one upstream
            // subscription, so the filter runs once per update no matter how many subscribers
            // there are, and updates sent before anyone subscribes are lost.
            var cadenceUpdated =
                _cadenceSubject.Synchronize()
                    .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                    .Where(cadenceFilter.Filter)
                    .Publish();
            cadenceUpdated.Connect();
            CadenceUpdated = cadenceUpdated;
            // Logs whenever the device feeding the cadence stream changes; the other three streams
            // get the same logging.
            this.LogActiveDeviceChanges(CadenceUpdated, "Cadence");

            var heartRateUpdated =
                _heartRateSubject.Synchronize()
                    .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                    .Where(heartRateFilter.Filter)
                    .Publish();
            heartRateUpdated.Connect();
            HeartRateUpdated = heartRateUpdated;
            this.LogActiveDeviceChanges(HeartRateUpdated, "HeartRate");

            var powerUpdated =
                _powerSubject.Synchronize()
                    .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                    .Where(powerFilter.Filter)
                    .Publish();
            powerUpdated.Connect();
            PowerUpdated = powerUpdated;
            this.LogActiveDeviceChanges(PowerUpdated, "Power");

            // Speed updates that pass the filter also run through the spike filter, and the update
            // it returns is what subscribers receive.
            var speedUpdated =
                _speedSubject.Synchronize()
                    .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                    .Where(speedFilter.Filter)
                    .Select(spikeFilter.Filter)
                    .Publish();
            speedUpdated.Connect();
            SpeedUpdated = speedUpdated;
            this.LogActiveDeviceChanges(SpeedUpdated, "Speed");

            if (_enableTrainerModeHandling)
            {
                // Speed updates drive the minimum-erg checks, which also read the power state
                // maintained by the subscription just below.
                SpeedUpdated.Subscribe(DeviceUpdateForMinimumErg);
            }

            // Keeps _lastPower and the zero-power start time current. Example: readings 150, null
            // at t=10, 0 at t=11, then 120 set _lastPower to 0 and the start time to t=10 on the
            // null, keep t=10 on the 0, then clear it to null on 120.
            PowerUpdated.Subscribe((IDeviceUpdate<IPowerDevice, int?> update) =>
            {
                _lastPower = update.Value ?? 0;
                if (_lastPower > 0)
                {
                    _lastPowerHasBeen0Since = null;
                }
                else if (_lastPowerHasBeen0Since == null)
                {
                    _lastPowerHasBeen0Since = _timeProvider.DateTimeUtcNow;
                }
            });

            // Pedal force angle, power balance and rider position readings are handed to this
            // aggregator by the Send methods below, and it also watches PowerUpdated; the matching
            // public observables come from it.
            _powerBasedCyclingDynamicsAggregator = new PowerBasedCyclingDynamicsAggregator(2);
            _powerBasedCyclingDynamicsAggregator.ListenForActivePowerDevice(PowerUpdated);

            if (_enableTrainerModeHandling)
            {

                // Logs each non-null mode, skipping one equal to the mode logged just before it.
                TrainerModeChanged.Where(mode => mode != null).DistinctUntilChanged().Subscribe(mode =>
                    _logWriter.WriteLine(mode.Log())
                );
            }
        }

        /// <summary>
        /// Scan pairs each update with the one before it, and DistinctUntilChanged on the current
        /// device passes a pair only when its device differs from that of the last pair passed, so
        /// the first update always logs. Example: A=100, A=110, B=90 logs A with no previous value,
        /// then B with previous value 110, the last reading from A.
        /// </summary>
        private void LogActiveDeviceChanges<TDevice, TValue>(IObservable<IDeviceUpdate<TDevice, TValue?>> observable, string name)
            where TDevice : IDevice where TValue : struct
        {
            observable.Scan(new Tuple<IDeviceUpdate<TDevice, TValue?>, IDeviceUpdate<TDevice, TValue?>>(null, null),
                    (previousTuple, deviceUpdate) => new Tuple<IDeviceUpdate<TDevice, TValue?>, IDeviceUpdate<TDevice, TValue?>>(deviceUpdate, previousTuple.Item1))
                .DistinctUntilChanged(tuple => tuple.Item1.Device)
                .Subscribe(tuple => this.LogDeviceUpdate(name, tuple.Item1, tuple.Item2?.Value));
        }

        /// <summary>
        /// Null-conditional access lets an update with no device log empty type, name and id fields
        /// instead of throwing.
        /// </summary>
        private void LogDeviceUpdate<TDevice, TValue>(string name, IDeviceUpdate<TDevice, TValue?> update, TValue? previousValue)
            where TDevice : IDevice where TValue : struct {
            var logMessage = string.Format("Active {0} Device Changed - Type:{1}, Name:{2}, Id:{3}, Value:{4}, Previous value: {5}.",
                name,
                update.Device?.GetType()?.Name,
                update.Device?.Name,
                update.Device?.Id,
                update.Value,
                previousValue);
            TrackingLastFileLogger.Log(logMessage, GetType().Name);
        }

        /// <summary>
        /// A value is kept only when the device is connected; a null device or any other state
        /// produces an update with a null value, which is still sent on.
        /// </summary>
        public static IDeviceUpdate<ICadenceDevice, int?> GenerateCadenceUpdate(ICadenceDevice device, int? value)
        {
            return new DeviceUpdate<ICadenceDevice, int?>(device,
                device?.State == DeviceState.Connected ? DeviceValueFilter.Cadence(value) : null);
        }

        /// <summary>
        /// Builds the update with the connected-state check, then sends it like the overload below.
        /// </summary>
        public void SendDeviceCadenceUpdate(ICadenceDevice device, int? value)
        {
            SendDeviceCadenceUpdate(GenerateCadenceUpdate(device, value));
        }

        /// <summary>
        /// Prebuilt updates go straight to the subject, so they skip the connected-state check and
        /// DeviceValueFilter; only the stream's cadence filter then applies.
        /// </summary>
        public void SendDeviceCadenceUpdate(IDeviceUpdate<ICadenceDevice, int?> update)
        {
            _cadenceSubject.OnNext(update);
        }

        public static IDeviceUpdate<IHeartRateDevice, int?> GenerateHeartRateUpdate(IHeartRateDevice device, int? value)
        {
            return new DeviceUpdate<IHeartRateDevice, int?>(device,
                device?.State == DeviceState.Connected ? DeviceValueFilter.HeartRate(value) : null);
        }

        public void SendDeviceHeartRateUpdate(IHeartRateDevice device, int? value)
        {
            SendDeviceHeartRateUpdate(GenerateHeartRateUpdate(device, value));
        }

        public void SendDeviceHeartRateUpdate(IDeviceUpdate<IHeartRateDevice, int?> update)
        {
            _heartRateSubject.OnNext(update);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the value becomes null when the device is not
        /// connected, or when it is a cadence-optional device currently set to output cadence only;
        /// otherwise it goes through DeviceValueFilter.Power.
        /// </summary>
        public static IDeviceUpdate<IPowerDevice, int?> GeneratePowerUpdate(IPowerDevice device, int? value)
        {
            var cadenceOnlyDevice = device as IOptionalCadenceOnlyDevice;
            return new DeviceUpdate<IPowerDevice, int?>(device,
                device?.State != DeviceState.Connected || cadenceOnlyDevice != null && cadenceOnlyDevice.OutputCadenceOnly ? null : DeviceValueFilter.Power(value));
        }

        public void SendDevicePowerUpdate(IPowerDevice device, int? value)
        {
            SendDevicePowerUpdate(GeneratePowerUpdate(device, value));
        }

        public void SendDevicePowerUpdate(IDeviceUpdate<IPowerDevice, int?> update)
        {
            _powerSubject.OnNext(update);
        }

        public static IDeviceUpdate<ISpeedDevice, double?> GenerateSpeedUpdate(ISpeedDevice device, double? value)
        {
            return new DeviceUpdate<ISpeedDevice, double?>(device,
                device?.State == DeviceState.Connected ? DeviceValueFilter.Speed(value) : null);
        }

        public void SendDeviceSpeedUpdate(ISpeedDevice device, double? value)
        {
            SendDeviceSpeedUpdate(GenerateSpeedUpdate(device, value));
        }

        public void SendDeviceSpeedUpdate(IDeviceUpdate<ISpeedDevice, double?> update)
        {
            _speedSubject.OnNext(update);
        }

        /// <summary>
        /// Unlike the reading generators, no DeviceValueFilter is applied; the connected check
        /// alone decides whether the summary is kept.
        /// </summary>
        public static IDeviceUpdate<IPowerDevice, PedalForceAngleSummary> GeneratePedalForceAngleUpdate(IPowerDevice device, PedalForceAngleSummary value)
        {
            return new DeviceUpdate<IPowerDevice, PedalForceAngleSummary>(device,
                device?.State == DeviceState.Connected ? value : null);
        }

        /// <summary>
        /// Sends straight to the aggregator, which publishes through PedalForceAngleUpdated; no
        /// connected-state check is made here.
        /// </summary>
        public void SendDevicePedalForceAngleUpdate(IPowerDevice device, PedalForceAngleSummary pd)
        {
            _powerBasedCyclingDynamicsAggregator.NotifyPedalForceAngle(device, pd);
        }

        /// <summary>
        /// Same connected-only rule as the other generators, with the balance passed through
        /// unchanged.
        /// </summary>
        public static IDeviceUpdate<IPowerDevice, double?> GeneratePedalPowerRightBalanceUpdate(IPowerDevice device, double? value)
        {
            return new DeviceUpdate<IPowerDevice, double?>(device,
                device?.State == DeviceState.Connected ? value : null);
        }

        public void SendDevicePedalPowerRightBalanceUpdate(IPowerDevice device, double? rightBalance)
        {
            _powerBasedCyclingDynamicsAggregator.NotifyPedalPowerRightBalance(device, rightBalance);
        }

        public static IDeviceUpdate<IPowerDevice, RiderPosition?> GenerateRiderPositionUpdate(IPowerDevice device, RiderPosition? value)
        {
            return new DeviceUpdate<IPowerDevice, RiderPosition?>(device,
                device?.State == DeviceState.Connected ? value : null);
        }

        public void SendDeviceRiderPositionUpdate(IPowerDevice device, RiderPosition? rp)
        {
            _powerBasedCyclingDynamicsAggregator.NotifyRiderPosition(device, rp);
        }

        /// <summary>
        /// Runs for each filtered speed update and returns early when there is no speed value, no
        /// connected trainer, an ongoing spindown calibration or a non-erg mode. In minimum-erg
        /// mode, speed of at least 10 or positive power starts a two-second timer, and a later
        /// update after it expires restores the stored erg mode. Outside it, speed under 10 with
        /// power at zero for at least two seconds enters minimum-erg mode.
        /// </summary>
        private void DeviceUpdateForMinimumErg(IDeviceUpdate<ISpeedDevice, double?> speedUpdate)
        {
            if (!_enableTrainerModeHandling)
            {
                return;
            }
            // force boost quickly for dying trainers, but only if we're not calibrating
            // if in min erg mode
            //      if speed is > 10
            //          start timer
            //      if speed is > 10 && timer is > 2 seconds
            //          set erg mode to correct mode immediately
            // if in erg mode
            //      if speed is <= 10 & power is 0
            //          start timer
            //      if speed is <= 10 & power is 0 & timer is > 2 seconds
            //          start min erg mode

            if (speedUpdate.Value == null || !IsTrainerModeAvailable || IsSpindownCalibrating)
            {
                return;
            }

            var ergMode = TrainerMode as IErgMode;
            if (ergMode == null)
            {
                return;
            }

            var currentMinErgMode = ergMode as MinimumErgMode;
            // Example: entering minimum-erg mode at t=0 clears the timer; speed 12 at t=5 sets the
            // end time to t=7; any qualifying update at or after t=7 forces the desired erg mode
            // back. A slow, powerless update in between does not cancel the timer.
            if ((currentMinErgMode != null) && ((speedUpdate.Value >= 10) || (this._lastPower > 0)))
            {
                if (_minimumErgModeEndTime == DateTime.MinValue)
                {
                    _minimumErgModeEndTime = _timeProvider.DateTimeUtcNow.AddSeconds(2);
                    _logWriter.WriteLine($"Speed/Power up detected. ErgMode will be restored at {_minimumErgModeEndTime:HH:mm:ss}");
                }
                else if (_minimumErgModeEndTime <= _timeProvider.DateTimeUtcNow)
                {
                    _logWriter.WriteLine($"Forcing ErgMode change to: {currentMinErgMode.DesiredErgMode.Log()}");
                    // force bypasses UpdateTrainerMode's rule that merges erg requests into an
                    // active minimum-erg mode, so the stored erg mode actually replaces it.
                    UpdateTrainerMode(currentMinErgMode.DesiredErgMode, true);
                }
            }
            else if ((speedUpdate.Value < 10) && (_lastPowerHasBeen0Since != null))
            {
                // Example: power at 0 since t=10 and speed 5 at t=12.1 gives 2.1 seconds, so
                // minimum-erg mode starts; at t=11.5 nothing happens yet. The check on
                // currentMinErgMode keeps an active minimum-erg mode from being rebuilt.
                if (_timeProvider.DateTimeUtcNow.Subtract(_lastPowerHasBeen0Since.Value).TotalSeconds >= 2 &&
                    currentMinErgMode == null)
                {
                    _minimumErgModeEndTime = DateTime.MinValue;
                    // The current target power is wrapped as the erg mode to restore later.
                    var desiredMode = new MinimumErgMode(0, new ErgMode(ergMode.Power));
                    _logWriter.WriteLine("MininumErgMode threshold detected. " + desiredMode.Log());
                    // Goes through the setter without force; because the active mode is not a
                    // minimum-erg mode, the merge rule does not apply and the new mode replaces
                    // it.
                    TrainerMode = desiredMode;
                }
            }
        }

        public IObservable<Tuple<IDeviceController, IDevice, bool>> DeviceRegistrationChanged => _deviceRegistrationChanged;

        public bool IsSpindownCalibrating
        {
            get { return _isSpindownCalibrating; }
            // Acts only on a real change. When calibration ends, the current trainer mode is
            // published again before the flag event, so listeners receive the mode anew; devices
            // with a calibration stream drive this setter through RegisterDevice.
            set
            {
                if (_isSpindownCalibrating != value)
                {
                    _isSpindownCalibrating = value;
                    if (_enableTrainerModeHandling && !_isSpindownCalibrating)
                    {
                        _trainerModeChanged.OnNext(TrainerMode);
                    }

                    _isSpindownCalibratingChanged.OnNext(_isSpindownCalibrating);
                }
            }
        }

        public IObservable<bool> IsSpindownCalibratingChanged => _isSpindownCalibratingChanged;

        public bool IsTrainerModeAvailable
        {
            get
            {
                // True when any registered trainer is connected; the list stays locked while it is
                // scanned.
                lock (_devices)
                {
                    return _devices.OfType<ITrainerDevice>().Any(d => d.State == DeviceState.Connected);
                }
            }
        }

        public int TrainerTimeOffset
        {
            get
            {
                lock (_devices)
                {
                    // Uses the first connected trainer in registration order, or 0 when none is
                    // connected.
                    var trainerDevice = _devices.OfType<ITrainerDevice>().FirstOrDefault(d => d.State == DeviceState.Connected);
                    return trainerDevice?.TrainerTimeOffset ?? 0;
                }
            }
        }

        /// <summary>
        /// Hot, filtered streams assigned once in the constructor.
        /// </summary>
        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated { get; }
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated { get; }
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated { get; }
        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated { get; }
        public IObservable<IDeviceUpdate<IPowerDevice, PedalForceAngleSummary>> PedalForceAngleUpdated => _powerBasedCyclingDynamicsAggregator.PedalForceAngleUpdate;
        public IObservable<IDeviceUpdate<IPowerDevice, double?>> PedalPowerRightBalanceUpdated => _powerBasedCyclingDynamicsAggregator.PedalPowerRightBalanceUpdate;
        public IObservable<IDeviceUpdate<IPowerDevice, RiderPosition?>> RiderPositionUpdated => _powerBasedCyclingDynamicsAggregator.RiderPositionUpdate;
        public IObservable<Unit> PlayPauseToggleRequested => PlayPauseToggleRequestedSubject;
        public IObservable<Unit> PlayRequested => PlayRequestedSubject;
        public IObservable<Unit> PauseRequested => PauseRequestedSubject;

        public IObservable<int> IntensityChangeRequested => IntensityChangeRequestedSubject;

        private PowerBasedCyclingDynamicsAggregator _powerBasedCyclingDynamicsAggregator;

        public ITrainerModeManager TrainerModeManager { get; }

        public ITrainerMode TrainerMode
        {
            // Reads null whenever trainer-mode handling is disabled, so callers cannot tell a
            // disabled controller from one with no mode set.
            get => _enableTrainerModeHandling ? _trainerMode : null;
            set
            {
                if (_enableTrainerModeHandling)
                {
                    UpdateTrainerMode(value, false);
                }
            }
        }

        /// <summary>
        /// Same-mode requests are compared with object.Equals before the lock is taken, so two
        /// nulls count as equal. Example: with ErgMode(200) active, ten more equal requests are
        /// dropped as the counter climbs to 10; the eleventh raises it to 11, passes, is published
        /// again and resets the counter to 0.
        /// </summary>
        private void UpdateTrainerMode(ITrainerMode newTrainerMode, bool force)
        {
            if (!_enableTrainerModeHandling)
            {
                return;
            }
            if (Equals(_trainerMode, newTrainerMode) && ++this._trainerModeSameCount <= 10)
            {
                // This will ignore same-mode update requests, but will try to mix it up with shuffled requests
                // every 10 requests by letting them through.
                return;
            }

            lock (SyncLock)
            {
                // While minimum-erg mode is active, an unforced erg request only replaces the mode
                // it will restore and raises no event; non-erg modes, forced calls and every other
                // case replace the mode and publish it.
                if (_trainerMode is MinimumErgMode minimumErgMode && newTrainerMode is IErgMode && !force)
                {
                    minimumErgMode.UpdateDesiredErgMode((IErgMode) newTrainerMode);
                }
                else
                {
                    _trainerModeSameCount = 0;
                    // The field is set before OnNext, so subscribers reading TrainerMode during
                    // the event see the new mode.
                    _trainerModeChanged.OnNext(_trainerMode = newTrainerMode);
                }
            }
        }

        private double _tiltPercentage;
        /// <summary>
        /// Stays 0 until SetRiderWeight is called, so devices registered before then receive 0.
        /// </summary>
        private double _riderWeight;

        public double TiltPercentage
        {
            get => _tiltPercentage;
            set => UpdateTiltPercentage(value);
        }

        /// <summary>
        /// Ignores an unchanged value and any change while the last power is zero or lower; a
        /// dropped value is not kept. Example: at 0%, setting 3 while power is 0 leaves 0; setting
        /// 3 again once power is 150 stores and emits 3.
        /// </summary>
        private void UpdateTiltPercentage(double tiltPercentage)
        {
            if (_tiltPercentage.Equals(tiltPercentage) || _lastPower <= 0)
            {
                return;
            }

            _tiltPercentage = tiltPercentage;
            _tiltChanged.OnNext(_tiltPercentage);
        }

        public void InitializeTilt()
        {
            // Carries no value; listeners to DoInitializeTilt decide what initializing means.
            _doInitializeTilt.OnNext(Unit.Default);
        }

        /// <summary>
        /// Returns a trainer only when at least one registered power meter exists besides trainers,
        /// virtual power devices and cadence-optional devices in cadence-only mode; that meter's
        /// connection state is not checked. In that case the first connected trainer whose
        /// PowerMatch is not Disable is returned, otherwise null.
        /// </summary>
        public ITrainerDevice GetTrainerDeviceReadyForPowermatch()
        {
            lock (_devices)
            {
                if (!_devices.OfType<IPowerDevice>().Any(d => !(d is ITrainerDevice) && !(d is IVirtualPowerDevice) && !(d is IOptionalCadenceOnlyDevice &&
                                                              ((IOptionalCadenceOnlyDevice)d).OutputCadenceOnly)))
                {
                    return null;
                }

                return _devices.OfType<ITrainerDevice>()
                    .FirstOrDefault(d => d.State == DeviceState.Connected && d.PowerMatch != PowerMatch.Disable);
            }
        }

        public PowerMatch? GetCurrentPowermatchSetting()
        {
            // Null when no trainer is ready for power matching.
            return GetTrainerDeviceReadyForPowermatch()?.PowerMatch;
        }

        /// <summary>
        /// Monitor locks are re-entrant, so the nested lock on _devices in
        /// GetTrainerDeviceReadyForPowermatch does not block. Returns 0 when no trainer is ready;
        /// outside erg mode it also resets the helper. Auto asks the helper using the last power
        /// reading, Manual uses the trainer's fixed offset, and any other setting gives 0.
        /// </summary>
        public int CalculatePowerMatchOffset(int targetPower, double targetPercent)
        {
            // used to prevent some concurrency issues during calc
            lock (_devices)
            {
                int powerMatchOffset = 0;

                var trainer = GetTrainerDeviceReadyForPowermatch();
                if (trainer == null) { return powerMatchOffset; }

                var ergMode = TrainerMode as IErgMode;
                if (ergMode == null)
                {
                    ResetPowerMatch();
                    return powerMatchOffset;
                }

                if (trainer.PowerMatch == PowerMatch.Auto)
                {
                    powerMatchOffset = _matchHelper.GetOffset(_lastPower, targetPower, targetPercent);
                }
                else if (trainer.PowerMatch == PowerMatch.Manual)
                {
                    powerMatchOffset = trainer.MatchOffset;
                }
                return powerMatchOffset;
            }
        }

        public void ResetPowerMatch()
        {
            _matchHelper.Reset();
        }

        /// <summary>
        /// Picks the first registered trainer whatever its state, preferring the manager's test
        /// mode over the device's default. The assignment goes through the TrainerMode setter, so
        /// it is ignored when trainer-mode handling is disabled, and it takes SyncLock while
        /// _devices is held.
        /// </summary>
        public void SetTrainerTestMode(int memberId)
        {
            lock (_devices)
            {
                var trainer = _devices.OfType<ITrainerDevice>().FirstOrDefault();
                if (trainer != null)
                {
                    TrainerMode = TrainerModeManager.GetTestMode(trainer, memberId) ?? trainer.DefaultTestMode;
                }
            }
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChanged;
        public IObservable<double> TiltChanged => _tiltChanged;
        public IObservable<Unit> DoInitializeTilt => _doInitializeTilt;

        /// <summary>
        /// Returns an array copy, so callers can enumerate it after the lock is released while
        /// other threads register or remove devices.
        /// </summary>
        public IEnumerable<T> GetDevices<T>() where T : IDevice
        {
            lock (_devices)
            {
                return _devices.OfType<T>().ToArray();
            }
        }

        /// <summary>
        /// Stored first so later registrations get it, then pushed to every registered device with
        /// a wheel circumference; the list is copied before iterating.
        /// </summary>
        public void SetWheelCircumference(double value)
        {
            _wheelCircumference = value;

            lock (_devices)
            {
                _devices.OfType<IHasWheelCircumference>().ToArray().ForEach(d => d.WheelCircumference = value);
            }
        }

        /// <summary>
        /// Same pattern as SetWheelCircumference, for devices that need the rider weight.
        /// </summary>
        public void SetRiderWeight(double value)
        {
            _riderWeight = value;

            lock (_devices)
            {
                _devices.OfType<IRequiresRiderWeight>().ToArray().ForEach(d => d.RiderWeight = value);
            }
        }

        /// <summary>
        /// Three cases count: a non-virtual power device that is not cadence-optional, a
        /// cadence-optional one not set to cadence-only output, or a virtual power device together
        /// with any speed device. A null state matches every state. Example: with Connected, a
        /// connected virtual power device plus a connected speed sensor gives true, while the
        /// virtual device alone gives false.
        /// </summary>
        public static bool HasPowerDeviceWithState(IEnumerable<IDevice> devices, DeviceState? state = null)
        {
            // Only power meters count, virtual power devices are left out here.
            var powerDevices = devices.OfType<IPowerDevice>().Where(d =>
                // Null check helps when we want any power device.
                (state == null || d.State == state.Value) && !(d is IVirtualPowerDevice)).ToList();

            var hasNormalPowerDevice = powerDevices.Any(d => !(d is IOptionalCadenceOnlyDevice));
            var hasOnlyPowerDeviceCouldBeCadenceDevice = powerDevices.OfType<IOptionalCadenceOnlyDevice>().Any(d => !d.OutputCadenceOnly);
            var hasPowerAndSpeedDevice = devices.OfType<IPowerDevice>().Any(d => (state == null || d.State == state.Value) && d is IVirtualPowerDevice) &&
                                         devices.OfType<ISpeedDevice>().Any(d => state == null ? true : d.State == state.Value);

            return hasNormalPowerDevice || hasOnlyPowerDeviceCouldBeCadenceDevice || hasPowerAndSpeedDevice;
        }

        public static bool HasDeviceWithState<T>(IEnumerable<IDevice> devices, DeviceState? state = null)
            where T : IDevice
        {
            // A null state means any registered device of type T counts.
            return devices.OfType<T>().Any(d => state == null || d.State == state.Value);
        }

        public bool HasPowerDevice()
        {
            // No state filter, so disconnected devices count too.
            lock (_devices)
            {
                return HasPowerDeviceWithState(_devices);
            }
        }

        public bool HasCadenceDevice()
        {
            lock (_devices)
            {
                return HasDeviceWithState<ICadenceDevice>(_devices);
            }
        }

        public bool HasSpeedDevice()
        {
            lock (_devices)
            {
                return HasDeviceWithState<ISpeedDevice>(_devices);
            }
        }

        public bool HasHeartRateDevice()
        {
            lock (_devices)
            {
                return HasDeviceWithState<IHeartRateDevice>(_devices);
            }
        }

        public bool HasPedalToPlayCapableDevices()
        {
            lock (_devices)
            {
                // Only connected devices count here, with the same power rules as
                // HasPowerDeviceWithState.
                return HasPowerDeviceWithState(_devices, DeviceState.Connected) ||
                       HasDeviceWithState<ICadenceDevice>(_devices, DeviceState.Connected);
            }
        }

        /// <summary>
        /// Does nothing for a device that is not registered. The device is told and the event is
        /// raised while _devices is still locked, so subscribers run under that lock.
        /// </summary>
        public void DeregisterDevice(IDevice device)
        {
            lock (_devices)
            {
                if (!_devices.Contains(device))
                {
                    return;
                }

                _devices.Remove(device);
                device.DeregisterController(this);
                _deviceRegistrationChanged.OnNext(new Tuple<IDeviceController, IDevice, bool>(this, device, false));
            }
        }

        /// <summary>
        /// A duplicate registration is ignored. A new device is told about this controller, linked
        /// to the calibration flag if it supports spindown calibration, and given the stored wheel
        /// circumference and rider weight. It is announced last, all under the lock.
        /// </summary>
        public void RegisterDevice(IDevice device)
        {
            lock (_devices)
            {
                if (_devices.Contains(device))
                {
                    return;
                }

                _devices.Add(device);
                device.RegisterController(this);
                // Prefers the spindown interface and falls back to the kinetic one; either device
                // then drives IsSpindownCalibrating through its IsCalibratingChanged stream.
                var calibratable = (ICalibratable)(device as ISpindownCalibratable) ?? device as IKineticSpindownCalibratable;
                if (calibratable != null)
                {
                    calibratable.IsCalibratingChanged.Subscribe(x => IsSpindownCalibrating = x);
                }

                if (device is IHasWheelCircumference)
                {
                    ((IHasWheelCircumference) device).WheelCircumference = _wheelCircumference;
                }

                if (device is IRequiresRiderWeight riderWeightDevice)
                {
                    riderWeightDevice.RiderWeight = _riderWeight;
                }

                _deviceRegistrationChanged.OnNext(new Tuple<IDeviceController, IDevice, bool>(this, device, true));
            }
        }

        /// <summary>
        /// Immutable device and value pair built by the Generate methods; ToString shows both
        /// parts.
        /// </summary>
        private class DeviceUpdate<TDevice, TValue> : IDeviceUpdate<TDevice, TValue>
            where TDevice : IDevice
        {
            public DeviceUpdate(TDevice device, TValue value)
            {
                Device = device;
                Value = value;
            }

            public TDevice Device { get; }

            public TValue Value { get; }

            public override string ToString()
            {
                return $"Device: {Device}, Value: {Value}";
            }
        }
    }
}
