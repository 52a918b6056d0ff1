/*
 * Drives a smart trainer over Bluetooth. It turns cycling-power measurements into speed, power and
 * cadence updates, and it sends load, mode and tilt commands through two control-point
 * characteristics. It also runs spindown calibration, whose state lives in a flag plus several
 * subjects. A spindown starts in RequestSpindown, the control point reports readiness and a
 * result, and OnNotifySpindownResult routes that result to DoCalibrationComplete or
 * DoCalibrationFailure, which reset state before publishing. SubscribeToSubjects links the device
 * to a DeviceController in both directions: it applies the controller's mode and tilt changes on
 * the event-loop scheduler and forwards measurement updates back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks.Dataflow;
using ReactiveUI;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Utilities;
using ITrainerMode = ElneTia.Devices.Client.Interfaces.Devices.ITrainerMode;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class Kickr :
        AbstractCyclingPower,
        ITrainerDevice,
        ISpindownCalibratable,
        ITiltDevice
    {
        /// <summary>
        /// Emits only from SetTrainerMode; SetErgMode, SetStandardMode and SetResistanceMode update
        /// CurrentTrainerMode without emitting here.
        /// </summary>
        readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

        /// <summary>
        /// Publishes each spindown observable created by RequestSpindown, so observers can follow a
        /// spindown that was started elsewhere.
        /// </summary>
        readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested =
            new Subject<IObservable<ISpindownUpdate>>();

        /// <summary>
        /// Backing field for IsCalibrating; change it only through the property so that
        /// IsCalibratingChanged stays in step.
        /// </summary>
        bool _isCalibrating;
        readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        readonly ISubject<ISpindownResult> _calibrationCompletedSubject = new Subject<ISpindownResult>();
        readonly ISubject<ISpindownResult> _calibrationFailureSubject = new Subject<ISpindownResult>();
        /// <summary>
        /// Fed from the control point's readiness stream, and forced to false whenever calibration
        /// completes or fails.
        /// </summary>
        readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();

        readonly CyclingPowerKickrControlPoint _cyclingPowerKickrControlPoint;
        readonly WahooAdvancedFitnessMachineControlPoint _advancedFitnessMachineControlPoint;
        readonly IScheduler _eventLoopScheduler;

        public Kickr(string id, string name, string advertisingName, DeviceService deviceService,
            IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
            : base(id, name, advertisingName, deviceService, hardwareConnector, SensorType.KickrTrainer,
                DeviceCategory.Trainer, deviceScheduler)
        {
            _eventLoopScheduler = deviceScheduler.GetEventLoopScheduler();
            // Measurement parsing uses the base class's wheel circumference, and OnSpeedChanged,
            // OnPowerChanged and OnCadenceChanged wrap its raw streams into device updates.
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference);
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(OnSpeedChanged);
            CyclingPowerMeasurement.PowerUpdated.Subscribe(OnPowerChanged);
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(OnCadenceChanged);

            _cyclingPowerKickrControlPoint = new CyclingPowerKickrControlPoint();
            // Spindown results reported by the trainer decide between DoCalibrationComplete and
            // DoCalibrationFailure.
            _cyclingPowerKickrControlPoint.SpindownResultResult.Subscribe(OnNotifySpindownResult);
            _cyclingPowerKickrControlPoint.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);
            _advancedFitnessMachineControlPoint = new WahooAdvancedFitnessMachineControlPoint();

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _cyclingPowerKickrControlPoint,
                _advancedFitnessMachineControlPoint
            };
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // Losing the connection mid-calibration reports a failure, which also ends any pending
            // spindown observable, because that observable waits on SpindownFailure.
            if (IsCalibrating)
                DoCalibrationFailure();
        }

        /// <summary>
        /// Initial ERG Mode value toggled to on device creation
        /// </summary>
        public ushort DefaultErgPower => 60;
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            // A null mode is ignored: nothing is sent, recorded or emitted.
            if (trainerMode == null) return;
            // The mode object receives this device first; the current mode is recorded and
            // announced only after SetMode returns.
            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        public void SetErgMode(IErgMode ergMode)
        {
            // Sends the target power as a load command; TrainerModeChanged is not raised here.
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

        public void InitializeTilt()
        {
            // Level ground is the starting tilt.
            SetTargetTilt(0);
        }

        public void SetTargetTilt(double tilt)
        {
            _advancedFitnessMachineControlPoint.SetTargetTilt(tilt);
        }

        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }

        public TrainerMode[] SupportedModes { get; } =
        {
            TrainerMode.Erg,
            TrainerMode.Standard,
            TrainerMode.Resistance,
            TrainerMode.SmartResistance
        };

        public ITrainerMode CurrentTrainerMode { get; private set; }

        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.One);

        public int TrainerTimeOffset => 1;

        internal void DoCalibrationComplete(ISpindownResult result)
        {
            // State is reset before the result is published, so completion observers already see
            // IsCalibrating false, the new LastCalibration and the result's Offset.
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
            // Failures carry an all-zero result with Failure status; values the trainer reported
            // are not passed on.
            _calibrationFailureSubject.OnNext(
                new SpindownResult(0, 0, 0, CalibrationStatus.Failure));
        }

        public void Calibrate()
        {
            // Ignores repeat requests while a spindown runs; RequestSpindown itself has no such
            // guard.
            if (IsCalibrating)
                return;
            RequestSpindown();
        }

        public void CancelCalibration()
        {
            DoCalibrationFailure();
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            // Set before the observable is built, so IsCalibratingChanged fires true before the
            // spindown command goes out.
            IsCalibrating = true;
            // The create callback runs once, when Connect below subscribes, so the spindown
            // command is sent immediately rather than when a caller subscribes.
            var observable = Observable.Create<ISpindownUpdate>(observer =>
            {
                _cyclingPowerKickrControlPoint.SetTrainerSpindownMode();
                observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.Requested});
                // Only the first true readiness value moves the status to InProgress.
                var calibrationReady = _cyclingPowerKickrControlPoint.IsCalibrationReady.Where(ready => ready)
                    .FirstAsync()
                    .Subscribe(_ => observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.InProgress}));
                // Amb follows whichever of the completion and failure streams emits first, and
                // FirstAsync takes that one result; it is reported with status Completed even for
                // a failure, and then the sequence ends.
                var completed = Observable.Amb(SpindownCompleted, SpindownFailure).FirstAsync()
                    .Subscribe(result =>
                    {
                        observer.OnNext(new SpindownUpdate {Result = result, Status = SpindownUpdateStatus.Completed});
                        observer.OnCompleted();
                    });
                return Disposable.Create(() =>
                {
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            observable.Connect();
            // Announced after connecting, so SpindownRequested observers receive a spindown that
            // is already running.
            _spindownRequested.OnNext(observable);
            return observable;
        }

        public void CancelSpindown()
        {
        }

        public float CalibrateReadySpeed => 38.62f;

        /// <summary>
        /// Yields the fixed ready speed once and then completes.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

        public bool IsCalibrating
        {
            get { return _isCalibrating; }
            set
            {
                // Emits only on a real change: going from false to true emits true, and setting
                // true again emits nothing. The assignment inside the call stores the value before
                // it is passed on.
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        /// <summary>
        /// Calibration and spindown streams are the same subjects exposed through two interfaces.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;
        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject;
        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailureSubject;

        public DateTime LastCalibration { get; private set; }

        public bool? IsCalibrationSupported => true;
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public int? Offset { get; set; }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The event payload is ignored; the controller's current TrainerMode is read and
            // applied on the event-loop scheduler.
            yield return deviceController.TrainerModeChanged.ObserveOn(_eventLoopScheduler).Subscribe(a =>
                {
                    SetTrainerMode(deviceController.TrainerMode);
                });
            // Tilt changes are applied one second after they arrive.
            yield return deviceController.TiltChanged.ObserveOn(_eventLoopScheduler).Delay(TimeSpan.FromSeconds(1))
                .Subscribe(SetTargetTilt);
            yield return deviceController.DoInitializeTilt.ObserveOn(_eventLoopScheduler).Delay(TimeSpan.FromSeconds(1))
                .Subscribe(a =>
                {
                    InitializeTilt();
                });
            // Measurement updates go back to the controller directly, without switching scheduler.
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
        }

        void OnSpeedChanged(double? speed)
        {
            SpeedUpdatedSubject.OnNext(
                DeviceController.GenerateSpeedUpdate(this, speed));
        }

        void OnPowerChanged(int? power)
        {
            PowerUpdatedSubject.OnNext(
                DeviceController.GeneratePowerUpdate(this, power));
        }

        void OnCadenceChanged(int? cadence)
        {
            CadenceUpdatedSubject.OnNext(
                DeviceController.GenerateCadenceUpdate(this, cadence));
        }

        void OnNotifySpindownResult(ISpindownResult result)
        {
            // Any status other than Success is treated as a failure.
            if (result.Status == CalibrationStatus.Success)
                DoCalibrationComplete(result);
            else
                DoCalibrationFailure();
        }
    }
}
