/*
 * Models a trainer reached through a Bluegiga adapter that reports cycling power and speed and
 * takes erg and standard modes through a control-point characteristic. Measurement values are
 * wrapped as device updates, published on base-class subjects and, once a DeviceController is
 * attached, forwarded to it. Calibration is a spindown: RequestSpindown marks the device as
 * calibrating, starts it on the control point and hands out a replayed stream of progress updates.
 * The control point's spindown result then goes through DoCalibrationComplete or
 * DoCalibrationFailure, and a trainer mode is reapplied. Subscriptions are registered with
 * LifetimeManager.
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
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class PowerBeamPro : AbstractCyclingPower, ITrainerDevice, ISpindownCalibratable, IHasWheelCircumference
    {
        private readonly PowerBeamControlPoint _powerBeamControlPoint;
        /// <summary>
        /// Backing field for IsCalibrating; writes go through the property so IsCalibratingChanged
        /// fires only when the value really flips.
        /// </summary>
        private bool _isCalibrating;

        protected readonly ILifetimeManager LifetimeManager = new LifetimeManager();

        public PowerBeamPro(string deviceId, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
            : base(deviceId, name, deviceService, hardwareConnector, SensorType.Trainer, DeviceCategory.Trainer, deviceScheduler)
        {
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference, false);

            CyclingPowerMeasurement.SpeedUpdated
                .Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)))
                    .RegisterWith(LifetimeManager);

            CyclingPowerMeasurement.PowerUpdated
                .Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)))
                    .RegisterWith(LifetimeManager);

            // SkipWarmUp is set from the display name, ignoring case: "PowerBeam Pro 1234" gives
            // true, "CycleOps Trainer" gives false.
            _powerBeamControlPoint = new PowerBeamControlPoint
            {
                SkipWarmUp = name.ToLowerInvariant().Contains("powerbeam")
            };

            // Handled on the thread that delivers the result. Any status other than Success counts
            // as failure. Either way a mode is reapplied afterwards: the current one, or erg at
            // DefaultErgPower (60) if none has been set yet.
            _powerBeamControlPoint.SpindownResult
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(spindownResult =>
                {
                    if (spindownResult.Status == CalibrationStatus.Success)
                    {
                        DoCalibrationComplete(spindownResult);
                    }
                    else
                    {
                        DoCalibrationFailure();
                    }

                    SetTrainerMode(CurrentTrainerMode ?? new ErgMode(DefaultErgPower));
                }).RegisterWith(LifetimeManager);

            // Copies the control point's readiness into this device's own IsCalibrationReady
            // subject, which DoCalibrationComplete and DoCalibrationFailure also reset to false.
            _powerBeamControlPoint.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext)
                .RegisterWith(LifetimeManager);

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _powerBeamControlPoint
            };
        }

        /// <summary>
        /// Dropping the connection mid-spindown reports a failure, so IsCalibrating is cleared and
        /// any pending spindown stream receives its Completed update.
        /// </summary>
        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            if (IsCalibrating)
            {
                DoCalibrationFailure();
            }
        }

        public ushort DefaultErgPower => 60;

        /// <summary>
        /// A null mode is ignored and the previous mode stays current. Only this method publishes
        /// TrainerModeChanged; the Set*Mode methods below just send the mode and record it.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            if (trainerMode == null)
            {
                return;
            }

            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        public void SetErgMode(IErgMode ergMode)
        {
            _powerBeamControlPoint.SetErgMode(ergMode);
            CurrentTrainerMode = ergMode;
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
            _powerBeamControlPoint.SetStandardMode(standardMode);
            CurrentTrainerMode = standardMode;
        }

        /// <summary>
        /// Only records the mode; nothing goes to the control point, and SupportedModes lists only
        /// Erg and Standard.
        /// </summary>
        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            CurrentTrainerMode = resistanceMode;
        }

        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }

        public TrainerMode[] SupportedModes =>
            new[]
            {
                TrainerMode.Erg,
                TrainerMode.Standard
            };

        public ITrainerMode CurrentTrainerMode { get; private set; }

        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.Seven);

        public int TrainerTimeOffset => 1;

        /// <summary>
        /// State is updated before the result is published, so completed-subscribers already see
        /// IsCalibrating false, the new LastCalibration (UTC) and Offset taken from the result.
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
        /// Publishes a zeroed SpindownResult with Failure status; LastCalibration and Offset keep
        /// their earlier values.
        /// </summary>
        internal void DoCalibrationFailure()
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _calibrationFailureSubject.OnNext(new SpindownResult(0.0f, 0.0f, 0, CalibrationStatus.Failure));
        }

        /// <summary>
        /// Repeated calls during a spindown do nothing. The returned stream is dropped here, but
        /// observers still get it through SpindownRequested.
        /// </summary>
        public void Calibrate()
        {
            if (IsCalibrating)
                return;

            RequestSpindown();
        }

        /// <summary>
        /// Ends the calibration locally by reporting failure; no command is sent to the control
        /// point.
        /// </summary>
        public void CancelCalibration()
        {
            DoCalibrationFailure();
        }

        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();
        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        /// <summary>
        /// Does not check IsCalibrating itself. Replay(1) plus Connect runs the Create body at
        /// once, so calibration starts now rather than on first subscription, and late subscribers
        /// get the latest update. Updates run Requested, then InProgress on the first ready signal,
        /// then Completed carrying the result.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;

            var update = Observable.Create<ISpindownUpdate>(observer =>
                {
                    // Only the first true readiness value counts; later values are ignored.
                    var calibrationReady = _powerBeamControlPoint.IsCalibrationReady.Where(ready => ready)
                        .FirstAsync()
                        .Subscribe(_ =>
                        {
                            observer.OnNext(new SpindownUpdate{ Status = SpindownUpdateStatus.InProgress });
                        });

                    // Amb takes whichever of the completed or failure subjects fires first, so a
                    // Completed update can carry a failure result.
                    var completed = SpindownCompleted.Amb(SpindownFailure)
                        .FirstAsync()
                        .Subscribe(result =>
                        {
                            observer.OnNext(new SpindownUpdate
                            {
                                Result = result,
                                Status = SpindownUpdateStatus.Completed
                            });

                            observer.OnCompleted();
                        });

                    // Both listeners are subscribed before the start command, so a response raised
                    // during StartCalibration still reaches them.
                    _powerBeamControlPoint.StartCalibration();
                    observer.OnNext(new SpindownUpdate{ Status = SpindownUpdateStatus.Requested });

                    return Disposable.Create(() =>
                    {
                        calibrationReady.Dispose();
                        completed.Dispose();
                    });
                }).Replay(1);

            update.Connect();
            // Publishes the same replayed stream so other observers can follow a spindown they did
            // not start.
            _spindownRequested.OnNext(update);
            return update;
        }

        public void CancelSpindown()
        { }

        public float CalibrateReadySpeed => 38.62f;

        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // The assignment inside OnNext stores the new value and then emits it.
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        /// <summary>
        /// One subject serves both CalibrationCompleted and SpindownCompleted; the failure subject
        /// below is shared the same way.
        /// </summary>
        private readonly ISubject<ISpindownResult> _calibrationCompletedSubject = new Subject<ISpindownResult>();
        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;
        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;

        private readonly ISubject<ISpindownResult> _calibrationFailureSubject = new Subject<ISpindownResult>();
        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject;
        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailureSubject;

        public DateTime LastCalibration { get; private set; }

        public virtual bool? IsCalibrationSupported => true;

        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public int? Offset { get; set; }

        /// <summary>
        /// The controller's mode-change value is ignored; its current TrainerMode is reread and
        /// applied on the task-pool scheduler. Each subscription is both yielded and registered
        /// with LifetimeManager.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ => SetTrainerMode(deviceController.TrainerMode)).RegisterWith(LifetimeManager);

            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate).RegisterWith(LifetimeManager);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate).RegisterWith(LifetimeManager);
        }
    }
}
