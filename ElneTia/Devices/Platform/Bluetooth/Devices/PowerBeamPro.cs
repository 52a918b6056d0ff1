/*
 * Models a smart trainer that reports power and speed through a cycling power measurement
 * characteristic and is driven through a separate control point. Measurement values flow from the
 * characteristic into the base class's power and speed subjects, and from there to the device
 * controller once SubscribeToSubjects runs. Calibration is a spindown. RequestSpindown starts it
 * on the control point and returns a replayed stream of progress updates. That stream ends when
 * DoCalibrationComplete or DoCalibrationFailure publishes a result, whether it came from the
 * control point, a cancel or a disconnect. Only control-point results also reapply the trainer
 * mode. The factory at the end picks this class or one of two sibling trainer classes by
 * advertised name.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class PowerBeamPro : AbstractCyclingPower, ITrainerDevice
    {
        /// <summary>
        /// A single control point instance serves both mode changes and calibration, and it is
        /// listed in Characteristics beside the measurement.
        /// </summary>
        private readonly Characteristics.PowerBeamControlPoint _powerBeamControlPoint;
        private bool _isCalibrating;

        /// <summary>
        /// Collects the subscriptions made here and in SubscribeToSubjects so they share one
        /// lifetime.
        /// </summary>
        protected readonly ILifetimeManager LifetimeManager = new LifetimeManager();

        /// <summary>
        /// These are plain subjects with no replay, so subscribers only see values pushed after
        /// they subscribe; RequestSpindown depends on this ordering.
        /// </summary>
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<ISpindownResult> _calibrationCompletedSubject = new Subject<ISpindownResult>();
        private readonly ISubject<ISpindownResult> _calibrationFailureSubject = new Subject<ISpindownResult>();
        /// <summary>
        /// Re-publishes the control point's readiness, and is forced to false whenever a
        /// calibration ends, whichever way it ends.
        /// </summary>
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();

        public PowerBeamPro(
            string deviceId,
            string name,
            string advertisingName,
            DeviceService deviceService,
            IBluetoothAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler
        ) : base(deviceId, name, advertisingName, deviceService, hardwareConnector, SensorType.Power, DeviceCategory.Trainer, deviceScheduler)
        {
            // Each speed and power value is wrapped as a device update with this trainer as source
            // and pushed to the base class subjects.
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference, false);
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed))).RegisterWith(LifetimeManager);
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power))).RegisterWith(LifetimeManager);

            // Warm-up is skipped when the name contains "powerbeam" in any case, e.g. "PowerBeam
            // Pro" gives true. The name must be non-null or ToLowerInvariant throws; the factory
            // guarantees this with its fallback.
            _powerBeamControlPoint = new Characteristics.PowerBeamControlPoint {
                SkipWarmUp = name.ToLowerInvariant().Contains("powerbeam")
            };
            // The Immediate scheduler runs this handler inline on the thread that delivers the
            // result.
            _powerBeamControlPoint.SpindownResult.ObserveOn(Scheduler.Immediate).Subscribe(spindownResult =>
            {
                if(spindownResult.Status == CalibrationStatus.Success)
                {
                    DoCalibrationComplete(spindownResult);
                }
                else
                {
                    DoCalibrationFailure();
                }
                // Any status other than Success counts as failure. Afterwards the last mode is
                // resent, or an ErgMode at DefaultErgPower (60) if none was ever set, so the
                // trainer leaves calibration in a known mode.
                SetTrainerMode(CurrentTrainerMode ?? new ErgMode(DefaultErgPower));
            }).RegisterWith(LifetimeManager);
            _powerBeamControlPoint.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext).RegisterWith(LifetimeManager);

            Characteristics = new List<ICharacteristic> { CyclingPowerMeasurement, _powerBeamControlPoint };
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // A spindown still pending when the connection drops is ended as a failure, so its
            // stream completes instead of waiting for a result that can no longer arrive.
            if(IsCalibrating) DoCalibrationFailure();
        }

        public ushort DefaultErgPower => 60;

        /// <summary>
        /// Null is ignored. The mode is handed this device first, then recorded and published, so
        /// TrainerModeChanged listeners only hear about it after SetMode has returned.
        /// </summary>
        public void SetTrainerMode( ITrainerMode trainerMode )
        {
            if( trainerMode == null )
            {
                return;
            }

            trainerMode.SetMode( this );
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext( trainerMode );
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        /// <summary>
        /// Sends the target to the control point and records it as current, but does not publish on
        /// TrainerModeChanged; only SetTrainerMode does.
        /// </summary>
        public void SetErgMode( IErgMode ergMode )
        {
            _powerBeamControlPoint.SetErgMode( ergMode );
            CurrentTrainerMode = ergMode;
        }

        public void SetStandardMode( IStandardMode standardMode )
        {
            _powerBeamControlPoint.SetStandardMode( standardMode );
            CurrentTrainerMode = standardMode;
        }

        /// <summary>
        /// Only records the mode; nothing is sent to the control point, and SupportedModes does not
        /// list resistance.
        /// </summary>
        public void SetResistanceMode( IResistanceMode resistanceMode )
        {
            CurrentTrainerMode = resistanceMode;
        }

        public PowerMatch PowerMatch { get; set; }

        public int MatchOffset { get; set; }

        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Standard };

        public ITrainerMode CurrentTrainerMode { get; private set; }

        public ITrainerMode DefaultTestMode => new StandardMode( StandardLevel.Five );

        public int TrainerTimeOffset => 1;

        /// <summary>
        /// Readiness drops and IsCalibrating clears before the result is published, so completion
        /// listeners already see the device idle. LastCalibration is stamped in UTC and Offset is
        /// copied from the result.
        /// </summary>
        internal void DoCalibrationComplete( ISpindownResult result )
        {
            _isCalibrationReady.OnNext( false );
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            Offset = result.Offset;
            _calibrationCompletedSubject.OnNext( result );
        }

        /// <summary>
        /// Also reached from cancel and disconnect. It publishes a result with zeros and Failure
        /// status, which the spindown stream takes as its Completed update. No trainer mode is
        /// reapplied on this path.
        /// </summary>
        internal void DoCalibrationFailure()
        {
            _isCalibrationReady.OnNext( false );
            IsCalibrating = false;
            _calibrationFailureSubject.OnNext( new SpindownResult( 0, 0, 0, CalibrationStatus.Failure, null ) );
        }

        public void Calibrate()
        {
            // Ignored while a calibration is pending, so repeated calls do not start a second
            // spindown.
            if(!IsCalibrating) RequestSpindown();
        }

        public void CancelCalibration()
        {
            DoCalibrationFailure();
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        /// <summary>
        /// Sets IsCalibrating but, unlike Calibrate, does not check it first. Replay(1) followed by
        /// Connect makes the stream hot: the body runs now rather than on first subscribe, so
        /// calibration starts at once and a later subscriber still receives the latest update.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;

            var spindownObservable = Observable.Create<ISpindownUpdate>(observer =>
            {
                // Only the first true readiness value produces an update, a single InProgress.
                var calibrationReady = _powerBeamControlPoint.IsCalibrationReady.Where(ready => ready).FirstAsync().Subscribe(_ =>
                {
                    observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.InProgress });
                });

                // Whichever of completion or failure fires first ends the stream with a Completed
                // update carrying that result. For example, a cancel yields Completed holding the
                // Failure result.
                var completed = Observable.Amb(SpindownCompleted, SpindownFailure).FirstAsync().Subscribe(result =>
                {
                    observer.OnNext(new SpindownUpdate { Result = result, Status = SpindownUpdateStatus.Completed });
                    observer.OnCompleted();
                });

                // Both listeners are attached before this call because the completion subjects do
                // not replay, and a result raised during the call would otherwise be lost.
                _powerBeamControlPoint.StartCalibration();
                observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.Requested });
                // Disposing detaches both listeners; nothing here tells the trainer to stop
                // calibrating.
                return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            spindownObservable.Connect();
            _spindownRequested.OnNext(spindownObservable);
            return spindownObservable;
        }

        public void CancelSpindown()
        {
            
        }

        public float CalibrateReadySpeed => 38.62f;

        /// <summary>
        /// Emits the fixed value once and completes.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // Only real changes are published, so assigning the same value twice emits
                // nothing.
                if(_isCalibrating != value)
                {
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
                }
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        /// <summary>
        /// CalibrationCompleted and SpindownCompleted expose the same subject under two interfaces,
        /// and the two failure streams below do the same.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;

        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject;

        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailureSubject;

        public DateTime LastCalibration { get; private set; }

        public virtual bool? IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public int? Offset { get; set; }

        protected override IEnumerable<IDisposable> SubscribeToSubjects( DeviceController deviceController )
        {
            // Mode changes are handled on a task pool scheduler and reread
            // deviceController.TrainerMode, ignoring the event payload. Each subscription is both
            // registered with LifetimeManager and returned to the caller.
            yield return deviceController.TrainerModeChanged.ObserveOn( _deviceScheduler.GetTaskPoolScheduler() ).Subscribe( _ => SetTrainerMode( deviceController.TrainerMode ) ).RegisterWith( LifetimeManager );
            yield return PowerUpdated.Subscribe( deviceController.SendDevicePowerUpdate ).RegisterWith( LifetimeManager );
            yield return SpeedUpdated.Subscribe( deviceController.SendDeviceSpeedUpdate ).RegisterWith( LifetimeManager );
        }

    }

    [Preserve(AllMembers = true)]
    public class PowerBeamProFactory : Platform.Blue.DeviceDetectors.PowerBeamProDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;
        public PowerBeamProFactory(IDeviceScheduler deviceScheduler)
        {
            this._deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, Platform.Blue.AdvertisingData advertisingData, DeviceService deviceService, Platform.Bluetooth.Interfaces.IBluetoothAdapter hardwareAdapter)
        {
            // Matching is on the advertised name, case-insensitive and in order: "magnus" and
            // "hammer" each get their own trainer class, so a name containing both goes to the
            // first. A null name fails both checks and gets this trainer with a fixed fallback
            // display name, while advertisingName stays null.
            if (advertisingData.Name?.ToLowerInvariant().Contains("magnus") == true)
                return new CycleOpsMagnus(id, advertisingData.Name, advertisingData.Name, deviceService,
                    hardwareAdapter, _deviceScheduler);

            if (advertisingData.Name?.ToLowerInvariant().Contains("hammer") == true)
                return new CycleOpsHammer(id, advertisingData.Name, advertisingData.Name, deviceService,
                    hardwareAdapter, _deviceScheduler);

            return new PowerBeamPro(id, advertisingData.Name ?? "CycleOps BLE Trainer", advertisingData.Name, deviceService, hardwareAdapter, _deviceScheduler);
        }
    }
}
