/*
 * Drives a Bluetooth smart trainer on top of the cycling power base device, using one measurement
 * characteristic and one Kickr-style control point characteristic. Speed, power and cadence
 * readings from the measurement are wrapped into device updates and pushed into the base subjects.
 * Trainer modes and spindown calibration are sent as control point commands. Spindown results come
 * back through that control point and end in either DoCalibrationComplete or DoCalibrationFailure,
 * which reset the calibration state and publish the result. RequestSpindown wraps one calibration
 * run in a replayed observable that reports the Requested, InProgress and Completed stages.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class OneUpUsa : AbstractCyclingPower, ITrainerDevice
    {
        /// <summary>
        /// Backing field for IsCalibrating; write through the property so every change is published
        /// on IsCalibratingChanged.
        /// </summary>
        private bool _isCalibrating = false;
        private readonly CyclingPowerKickrControlPoint _cyclingPowerKickrControlPoint;

        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        /// <summary>
        /// Each spindown request publishes its own progress observable here, so watchers can follow
        /// runs they did not start.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();

        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        /// <summary>
        /// The completed and failure subjects each back two public properties, typed as calibration
        /// results and as spindown results.
        /// </summary>
        private readonly ISubject<ISpindownResult> _calibrationCompletedSubject = new Subject<ISpindownResult>();
        private readonly ISubject<ISpindownResult> _calibrationFailureSubject = new Subject<ISpindownResult>();
        /// <summary>
        /// Fed by the control point's readiness, and also set to false whenever a calibration ends
        /// either way.
        /// </summary>
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();

        public OneUpUsa(string id,
            string name,
            string advertisingName,
            DeviceService deviceService,
            IBluetoothAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler)
            : base(id,
                name,
                advertisingName,
                deviceService,
                hardwareConnector,
                SensorType.Trainer,
                DeviceCategory.Trainer,
                deviceScheduler)
        {
            CyclingPowerMeasurement = new CyclingPowerMeasurement(SpeedDeviceConstants.DefaultWheelCircumference, false);
            // Each reading is wrapped by DeviceController into an update tied to this device
            // before it reaches the shared subjects.
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            _cyclingPowerKickrControlPoint = new CyclingPowerKickrControlPoint();
            // Scheduler.Immediate handles the result on the thread that delivers it. Any status
            // other than Success is treated as a failure.
            _cyclingPowerKickrControlPoint.SpindownResultResult
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(result =>
                {
                    if (result.Status == CalibrationStatus.Success)
                        DoCalibrationComplete(result);
                    else
                        DoCalibrationFailure();
                });
            // Forwards control point readiness into the device's own readiness subject.
            _cyclingPowerKickrControlPoint.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _cyclingPowerKickrControlPoint
            };
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // Losing the connection during a calibration is reported as a failure, which ends any
            // pending spindown observable with a failure result instead of leaving it waiting.
            if (IsCalibrating)
                DoCalibrationFailure();
        }

        public ushort DefaultErgPower => 60;
        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Standard, TrainerMode.Resistance };

        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            // A null mode is ignored, with no command sent and no change event published.
            if (trainerMode == null)
                return;

            // The mode is handed this device to apply itself. CurrentTrainerMode is then set here,
            // and only this path publishes TrainerModeChanged.
            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        /// <summary>
        /// Sends the ERG target power and records the mode but does not raise TrainerModeChanged;
        /// SetTrainerMode does that.
        /// </summary>
        public void SetErgMode(IErgMode ergMode)
        {
            _cyclingPowerKickrControlPoint.SetLoad(ergMode.Power);
            CurrentTrainerMode = ergMode;
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
            _cyclingPowerKickrControlPoint.SetStandardMode(standardMode.Level);
            CurrentTrainerMode = standardMode;
        }

        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            _cyclingPowerKickrControlPoint.SetResistanceMode(resistanceMode.Scale);
            CurrentTrainerMode = resistanceMode;
        }

        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }

        public ITrainerMode CurrentTrainerMode { get; private set; }

        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.Five);

        public int TrainerTimeOffset => 1;

        internal void DoCalibrationComplete(ISpindownResult result)
        {
            // Readiness and IsCalibrating are cleared before the result is published, so
            // subscribers reacting to the result already see calibration as finished.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            Offset = result.Offset;
            _calibrationCompletedSubject.OnNext(result);
        }

        internal void DoCalibrationFailure()
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            // A failure carries a result with zero values and Failure status, because no measured
            // data is available.
            _calibrationFailureSubject.OnNext(new SpindownResult(0, 0, 0, CalibrationStatus.Failure));
        }
        public void Calibrate()
        {
            // Repeated calls during a calibration are ignored here, while RequestSpindown itself
            // has no such check.
            if (IsCalibrating)
                return;
            RequestSpindown();
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        /// <summary>
        /// IsCalibrating is set before the observable is built. Replay(1) plus the immediate
        /// Connect start the run at once, whether or not anyone subscribes, and a late subscriber
        /// still receives the most recent stage.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;
            var spindown = Observable.Create<ISpindownUpdate>(observer =>
            {
                // Runs when Connect subscribes, so the spindown command goes to the trainer during
                // this call.
                _cyclingPowerKickrControlPoint.SetTrainerSpindownMode();
                observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.Requested });

                // Only the first true readiness value produces the InProgress update; false values
                // and later ones are skipped.
                var calibrationReady = _cyclingPowerKickrControlPoint.IsCalibrationReady
                                           .Where(ready => ready)
                                           .FirstAsync()
                                           .Subscribe(_ => observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.InProgress }));

                // Amb follows whichever of completion or failure emits first, and FirstAsync takes
                // one result. That result goes out as the Completed stage, whatever its status,
                // and the observable then completes.
                var completed =
                    SpindownCompleted
                        .Amb(SpindownFailure)
                        .FirstAsync()
                        .Subscribe(result =>
                        {
                            observer.OnNext(new SpindownUpdate { Result = result, Status = SpindownUpdateStatus.Completed });
                            observer.OnCompleted();
                        });

                // Disposing the run drops both inner subscriptions; the trainer is sent no further
                // command.
                return Disposable.Create(() =>
                {
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            spindown.Connect();
            _spindownRequested.OnNext(spindown);
            return spindown;
        }

        public void CancelSpindown()
        {
        }

        public float CalibrateReadySpeed => 38.62f;
        /// <summary>
        /// Emits the fixed ready speed once and completes, since the value never changes.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // Publishes only on an actual change. The assignment inside OnNext stores the
                // value and then passes it on.
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject; 

        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject; 

        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailureSubject;

        public DateTime LastCalibration { get; private set; }

        public bool IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public int? Offset { get; set; }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Mode changes from the controller are handled on the task pool scheduler. Each one
            // applies the controller's TrainerMode as it stands at delivery time, not the emitted
            // value.
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
        }
    }
}
