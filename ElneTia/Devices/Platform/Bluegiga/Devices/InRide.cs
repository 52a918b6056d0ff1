/*
 * Models a trainer that reports speed, cadence and power through a power measurement
 * characteristic and runs calibration spindowns through a control-point characteristic.
 * RequestSpindown sets IsCalibrating, signals readiness and returns a replayed progress stream.
 * The control point's spindown result is then routed by status to DoCalibrationResult or
 * DoCalibrationError. Both clear the flag and publish on the completed or failure subject, and the
 * progress stream ends with whichever of the two arrives first. Cancelling, or leaving the
 * connected state mid-spindown, takes the failure path with a null result. Each change to
 * HasProFlywheel re-sends configuration to the control point.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class InRide : AbstractCyclingPower, IKineticDevice
    {
        private bool _hasProFlywheel;

        private bool _isCalibrating;
        private readonly CyclingPowerInrideControlPoint _cyclingPowerInrideControlPoint;

        /// <summary>
        /// Emits every progress stream that RequestSpindown creates, so listeners can follow a
        /// spindown they did not start themselves.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();
        private readonly ISubject<bool> _hasProFlywheelChangedSubject = new Subject<bool>();
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<IKineticSpindownResult> _kineticSpindownCompletedSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<IKineticSpindownResult> _kineticSpindownFailureSubject = new Subject<IKineticSpindownResult>();
        /// <summary>
        /// Receives true when a spindown's progress stream starts and false when it succeeds or
        /// fails.
        /// </summary>
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();

        /// <summary>
        /// Holds this initial value until a successful spindown replaces it with the result's time.
        /// </summary>
        private float? _spindownTime = 2;
        private readonly ISubject<float?> _spindownTimeChangedSubject = new Subject<float?>();

        public InRide(string id, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
            : base(id, name, deviceService, hardwareConnector, SensorType.Power, DeviceCategory.Trainer, deviceScheduler)
        {
            CyclingPowerMeasurement = new InRideCyclingPowerMeasurement(WheelCircumference);
            // These three subscriptions re-tag each raw reading with this device before it enters
            // the base class's speed, cadence and power subjects.
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));

            _cyclingPowerInrideControlPoint = new CyclingPowerInrideControlPoint();
            // Only a Success status counts as a completed calibration; every other status goes to
            // the error path, still carrying the result so failure listeners can inspect it.
            _cyclingPowerInrideControlPoint.SpindownResultResult.Subscribe(result => {
                if(result.Status == KineticSpindownStatus.Success)
                    DoCalibrationResult(result);
                else
                    DoCalibrationError(result);
            });
            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _cyclingPowerInrideControlPoint
            };

            // The subject reports only changes, so the explicit call below sends the initial
            // configuration. Because the backing field starts false, that first call sends false
            // with spindown enabled.
            HasProFlywheelChanged.Subscribe(hasProFlywheel =>
            {
                SetKurtConfig(hasProFlywheel);
            });
            SetKurtConfig(HasProFlywheel);
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // Only fails a spindown that is actually in progress; failure listeners then receive
            // null rather than a result.
            if(IsCalibrating)
                DoCalibrationError(null);
        }

        private void SetKurtConfig(bool proFlywheel, bool enableSpindown = true)
        {
            _cyclingPowerInrideControlPoint.SetKurtConfig(proFlywheel, enableSpindown);
        }

        internal void DoCalibrationResult(IKineticSpindownResult result)
        {
            // Drops results that arrive when no spindown is pending, for example after a cancel.
            if(!IsCalibrating)
                return;
            // Readiness, flag, timestamp and SpindownTime are all updated before the completed
            // subject fires, so its subscribers read the new state.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            SpindownTime = result.Time;
            _kineticSpindownCompletedSubject.OnNext(result);
        }

        internal void DoCalibrationError(IKineticSpindownResult result)
        {
            // Unlike the success path, this runs even when idle, so CancelCalibration with no
            // spindown active still emits a failure carrying null.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _kineticSpindownFailureSubject.OnNext(result);
        }

        #region IKineticDevice
        public void Calibrate()
        {
            // Discards the returned stream; observers can still reach it through
            // SpindownRequested.
            RequestSpindown();
        }

        public void CancelCalibration()
        {
            DoCalibrationError(null);
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            // Set before the stream is built, so IsCalibratingChanged fires before the InProgress
            // update.
            IsCalibrating = true;
            // Replay(1) combined with the Connect call below runs this body immediately, once. The
            // InProgress update and the readiness signal therefore happen inside RequestSpindown,
            // and later subscribers receive the latest update plus completion.
            var ret = Observable.Create<ISpindownUpdate>(observer =>
            {
                observer.OnNext(new SpindownUpdate() { Status = SpindownUpdateStatus.InProgress });
                _isCalibrationReady.OnNext(true);
                // Amb takes whichever of success or failure emits first, and FirstAsync stops
                // after one value. The final update has status Completed in both cases, so callers
                // must inspect Result to tell them apart.
                return SpindownCompleted.Amb(SpindownFailure).FirstAsync().Subscribe(result =>
                {
                    observer.OnNext(new SpindownUpdate() { Result = result, Status = SpindownUpdateStatus.Completed });
                    observer.OnCompleted();
                });
            }).Replay(1);
            ret.Connect();
            _spindownRequested.OnNext(ret);
            return ret;
        }

        /// <summary>
        /// A spindown ends only through a result, CancelCalibration or leaving the connected state.
        /// </summary>
        public void CancelSpindown()
        {
            //Not supported
        }

        public float CalibrateReadySpeed => 33.8f;
        /// <summary>
        /// Emits the fixed value once and then completes; it never reports a change.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);
        public bool HasProFlywheel
        {
            get { return _hasProFlywheel; }
            set
            {
                // The assignment inside OnNext stores the value before publishing, so subscribers
                // that read the property see the new value; setting the same value publishes
                // nothing.
                if (_hasProFlywheel != value)
                    _hasProFlywheelChangedSubject.OnNext(_hasProFlywheel = value);
            }
        }

        public IObservable<bool> HasProFlywheelChanged => _hasProFlywheelChangedSubject;
        public bool IsCalibrating
        {
            get { return _isCalibrating; }
            set
            {
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        public IObservable<IKineticSpindownResult> KineticSpindownCompleted => _kineticSpindownCompletedSubject;
        /// <summary>
        /// Each subscription projects raw results through the factory, while CalibrationCompleted
        /// and CalibrationFailure expose the same subjects typed as ICalibrationResult.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted => _kineticSpindownCompletedSubject.Select(SpindownResultFactory.Create);
        public IObservable<ICalibrationResult> CalibrationCompleted => _kineticSpindownCompletedSubject;
        public IObservable<ICalibrationResult> CalibrationFailure => _kineticSpindownFailureSubject;
        public IObservable<IKineticSpindownResult> KineticSpindownFailure => _kineticSpindownFailureSubject;
        public IObservable<ISpindownResult> SpindownFailure => _kineticSpindownFailureSubject.Select(SpindownResultFactory.Create);
        /// <summary>
        /// Stays at default(DateTime) until the first successful spindown, then holds UTC time.
        /// </summary>
        public DateTime LastCalibration { get; private set;  }
        #endregion

        #region ICyclingTrainer

        public bool? IsCalibrationSupported => true;
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;
        public float? SpindownTime
        {
            get { return _spindownTime; }
            set
            {
                // Nullable comparison treats null versus a number as a change, so switching either
                // way publishes.
                if (_spindownTime != value)
                    _spindownTimeChangedSubject.OnNext(_spindownTime = value);
            }
        }

        public IObservable<float?> SpindownTimeChanged => _spindownTimeChangedSubject;

        /// <summary>
        /// Forwards only power, cadence and speed to the controller; calibration events reach
        /// observers through the properties above instead.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }
        #endregion

        public int? Offset { get; set; }
    }

    public class KineticSpindownResult : IKineticSpindownResult
    {
        public KineticSpindownResult(float time, KineticSpindownStatus status = KineticSpindownStatus.Success, DateTime? updated = null)
        {
            Time = time;
            // Defaults to the local current time when no timestamp is supplied.
            Updated = updated ?? DateTime.Now;
            Status = status;
        }

        public float Time { get; }
        public KineticSpindownStatus Status { get; set; }
        public DateTime Updated { get; }
    }

    public class InrideFactory : InrideDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;
        public InrideFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
        {
            // A null advertised name falls back to "Kinetic inRide".
            return new InRide(id, advertisingData.Name ?? "Kinetic inRide", deviceService, hardwareConnector, _deviceScheduler);
        }
    }
}
