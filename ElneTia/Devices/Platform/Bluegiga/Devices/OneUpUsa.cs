/*
 * Adapts a trainer reached through the Bluegiga adapter to the trainer interface. Power, speed and
 * cadence come from a cycling power measurement characteristic, and modes and spindown commands go
 * out through a control-point characteristic. Measurement values are re-published on the base
 * class's subjects, tagged with this device. Spindown results from the control point are routed by
 * status into DoCalibrationComplete or DoCalibrationFailure, whose subjects end the hot update
 * sequence that RequestSpindown returns. IsCalibrating is set before that sequence starts and
 * cleared by either path.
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
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    /// <summary>
    /// 1UpUsa trainer on the Bluegiga dongle, the twin of the Bluetooth one.
    /// </summary>
    public class OneUpUsa : AbstractCyclingPower, ITrainerDevice
    {
        private bool _isCalibrating = false;
        private readonly CyclingPowerKickrControlPoint _cyclingPowerKickrControlPoint;

        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();

        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<ISpindownResult> _calibrationCompletedSubject = new Subject<ISpindownResult>();
        private readonly ISubject<ISpindownResult> _calibrationFailureSubject = new Subject<ISpindownResult>();
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();

        public OneUpUsa(string id,
            string name,
            DeviceService deviceService,
            IBluegigaAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler)
            : base(id,
                name,
                deviceService,
                hardwareConnector,
                SensorType.Trainer,
                DeviceCategory.Trainer,
                deviceScheduler)
        {
            // The measurement starts with the default wheel circumference. Each value is wrapped
            // with this device and pushed into the base class's subjects.
            CyclingPowerMeasurement = new CyclingPowerMeasurement(SpeedDeviceConstants.DefaultWheelCircumference, false);
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            _cyclingPowerKickrControlPoint = new CyclingPowerKickrControlPoint();
            // Success passes the device's result to DoCalibrationComplete. Every other status goes
            // to DoCalibrationFailure, which ignores the device's result and publishes its own.
            _cyclingPowerKickrControlPoint.SpindownResultResult
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(result =>
                {
                    if (result.Status == CalibrationStatus.Success)
                        DoCalibrationComplete(result);
                    else
                        DoCalibrationFailure();
                });
            // Readiness is copied into the public IsCalibrationReady stream, while RequestSpindown
            // watches the control point's stream directly.
            _cyclingPowerKickrControlPoint.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _cyclingPowerKickrControlPoint
            };
        }

        /// <summary>
        /// A disconnect during a spindown is treated as a failure, so a pending spindown sequence
        /// gets a Completed update carrying a failure result and ends.
        /// </summary>
        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            if (IsCalibrating)
                DoCalibrationFailure();
        }

        public ushort DefaultErgPower => 60;
        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Standard, TrainerMode.Resistance };

        /// <summary>
        /// A null mode is ignored. The mode is applied before it is recorded and published, so
        /// TrainerModeChanged subscribers see a mode that is already in effect.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            if (trainerMode == null)
                return;

            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        public void SetErgMode(IErgMode ergMode)
        {
            // The power value is passed to the control point without conversion.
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

        /// <summary>
        /// Creates a new StandardMode at level Five on each read.
        /// </summary>
        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.Five);

        public int TrainerTimeOffset => 1;

        /// <summary>
        /// Has no IsCalibrating check, so a successful result that arrives outside a calibration
        /// still updates LastCalibration and Offset and publishes a completion. State is reset
        /// before publishing, so handlers see the device idle.
        /// </summary>
        internal void DoCalibrationComplete(ISpindownResult result)
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            Offset = result.Offset;
            _calibrationCompletedSubject.OnNext(result);
        }

        /// <summary>
        /// Publishes a SpindownResult with zeros for its three numeric arguments and Failure
        /// status, so failure subscribers never receive null from this path.
        /// </summary>
        internal void DoCalibrationFailure()
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _calibrationFailureSubject.OnNext(new SpindownResult(0, 0, 0, CalibrationStatus.Failure));
        }
        /// <summary>
        /// A repeated request while a spindown runs is ignored.
        /// </summary>
        public void Calibrate()
        {
            if (IsCalibrating)
                return;
            RequestSpindown();
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        /// <summary>
        /// Sets IsCalibrating first, then builds a hot replayed sequence whose body runs at Connect
        /// and sends SetTrainerSpindownMode once.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;
            var spindown = Observable.Create<ISpindownUpdate>(observer =>
            {
                _cyclingPowerKickrControlPoint.SetTrainerSpindownMode();
                observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.Requested });

                // Only the first true readiness value from the control point becomes an InProgress
                // update.
                var calibrationReady = _cyclingPowerKickrControlPoint.IsCalibrationReady
                                           .Where(ready => ready)
                                           .FirstAsync()
                                           .Subscribe(_ => observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.InProgress }));

                // Amb keeps whichever of completed or failure emits first, and FirstAsync takes
                // one result. That gives one Completed update carrying the result, followed by
                // completion.
                var completed =
                    SpindownCompleted
                        .Amb(SpindownFailure)
                        .FirstAsync()
                        .Subscribe(result =>
                        {
                            observer.OnNext(new SpindownUpdate { Result = result, Status = SpindownUpdateStatus.Completed });
                            observer.OnCompleted();
                        });

                return Disposable.Create(() =>
                {
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            // Announced after Connect, so a watcher that subscribes immediately gets the Requested
            // update from the replay buffer.
            spindown.Connect();
            _spindownRequested.OnNext(spindown);
            return spindown;
        }

        public void CancelSpindown()
        {
        }

        /// <summary>
        /// A fixed value; CalibrateReadySpeedChanged emits it once and then completes.
        /// </summary>
        public float CalibrateReadySpeed => 38.62f;
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

        /// <summary>
        /// The setter is public and publishes only when the value flips, so outside code that
        /// writes it also triggers IsCalibratingChanged.
        /// </summary>
        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        /// <summary>
        /// CalibrationCompleted and SpindownCompleted share one subject, as do the two failure
        /// streams, so each result reaches both views.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject; 

        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject; 

        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailureSubject;

        public DateTime LastCalibration { get; private set; }

        public bool IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public int? Offset { get; set; }

        /// <summary>
        /// Mode changes are handled on the task-pool scheduler and apply the controller's current
        /// TrainerMode rather than the event payload. Power, speed and cadence are forwarded to the
        /// controller as they are.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
        }
    }
}
