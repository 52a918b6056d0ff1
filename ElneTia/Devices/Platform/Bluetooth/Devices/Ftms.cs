/*
 * Represents a Bluetooth smart trainer using the Fitness Machine Service. The constructor builds
 * five characteristic handlers and wires their observables to this class's power, cadence, speed,
 * resistance range and calibration state, and it ties the control point's connection to the device
 * state. Indoor bike data is turned into device updates and forwarded to a DeviceController
 * through SubscribeToSubjects. Trainer modes flow the other way, into control point load or
 * resistance commands. Spindown calibration runs through RequestSpindown, which starts the
 * procedure on the control point and reports progress until a status result or leaving the
 * connected state ends it through DoCalibrationComplete or DoCalibrationFailure.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class Ftms : AbstractBluetoothDevice,
        IHasWheelCircumference,
        IRequiresWheelCircumference,
        ITrainerDevice,
        IFtmsCalibratable
    {
        /// <summary>
        /// Shared by the resistance-range and target-speed wiring, the trainer-mode setters and
        /// every calibration step, and connected or disconnected as the device state changes.
        /// </summary>
        private readonly FtmsFitnessMachineControlPoint _fitnessMachineControlPoint;
        private readonly FtmsIndoorBikeData _ftmsIndoorBikeData;
        /// <summary>
        /// Holds the adjusted circumference in the same units as
        /// SpeedDeviceConstants.DefaultWheelCircumference, and is also pushed into the indoor bike
        /// data parser whenever it changes.
        /// </summary>
        private double _wheelCircumference;
        private bool _isCalibrating;

        protected readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> PowerUpdatedSubject =
            new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        protected readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdatedSubject =
            new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        protected readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdatedSubject =
            new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        /// <summary>
        /// Being a BehaviorSubject, a new subscriber immediately receives the current calibrating
        /// flag, which starts at false.
        /// </summary>
        private readonly ISubject<bool> _isCalibratingChangedSubject = new BehaviorSubject<bool>(false);
        private readonly ISubject<bool> _isCalibrationReady = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Holds the speed to reach before a spindown; it starts at 20 and is replaced by the
        /// control point's target speeds scaled by 0.01.
        /// </summary>
        private readonly BehaviorSubject<float> _calibrateReadySpeedSubject = new BehaviorSubject<float>(20f); 
        private readonly ISubject<ISpindownResult> _calibrationCompletedSubject = new Subject<ISpindownResult>();
        private readonly ISubject<ISpindownResult> _calibrationFailedSubject = new Subject<ISpindownResult>();
        /// <summary>
        /// Each RequestSpindown call publishes its own replaying progress stream here.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();

        public Ftms(
            string deviceId,
            string name,
            string advertisingName,
            IDeviceService deviceService,
            IBluetoothAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler) : base(
            deviceId,
            deviceService,
            hardwareConnector,
            name,
            advertisingName,
            SensorType.SmartTrainer,
            DeviceCategory.Trainer,
            deviceScheduler)
        {
            var fitnessMachineFeature = new FtmsFitnessMachineFeature();

            // Calibration support stays null until the feature characteristic reports, and each
            // report republishes device information so listeners see the new flag.
            fitnessMachineFeature.IsSpinDownControlSupported.Subscribe(isSupported =>
            {
                IsCalibrationSupported = isSupported;
                DeviceInformationChangedSubject.OnNext(DeviceInformation);
            });

            var fitnessMachineStatus = new FtmsFitnessMachineStatus();
            _fitnessMachineControlPoint = new FtmsFitnessMachineControlPoint(deviceScheduler.GetTaskPoolScheduler(), fitnessMachineStatus);

            // The base constructor has already set Name by this point, so the per-name divisor
            // applies; any other name keeps the default circumference.
            var circumference = GetAdjustedCircumference(SpeedDeviceConstants.DefaultWheelCircumference);
            _ftmsIndoorBikeData = new FtmsIndoorBikeData(circumference);

            _ftmsIndoorBikeData.InstantPowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController
                                                                      .GeneratePowerUpdate(this, power == null
                                                                          ? (int?) null
                                                                          : Convert.ToInt32(power))));

            // Raw speed goes through CalculateSpeed and is truncated to a whole number; with the
            // default circumference a raw 2550 gives 25 (25.5 truncated), while an adjusted
            // circumference also divides the result by that name's factor.
            _ftmsIndoorBikeData.InstantSpeedUpdated.Subscribe(speed =>
                SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, (double?) (speed == null
                    ? (ushort?) null
                    : (ushort) CalculateSpeed(speed.Value, WheelCircumference)))));

            // Raw cadence is halved and rounded with Math.Round's default to-even rule, so 181
            // gives 90 (from 90.5) and 183 gives 92 (from 91.5).
            _ftmsIndoorBikeData.InstantCadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(
                DeviceController.GenerateCadenceUpdate(this,
                    cadence == null ? (int?) null : (int) Math.Round(cadence.Value * 0.5))));

            var ftmsSupportedResistanceLevelRange = new FtmsSupportedResistanceLevelRange();

            // A missing level is stored on the control point as 0.
            ftmsSupportedResistanceLevelRange.MinimumResistanceLevelChanged.Subscribe(level =>
                _fitnessMachineControlPoint.MinimumResistanceLevel = level ?? 0);
            ftmsSupportedResistanceLevelRange.MaximumResistanceLevelChanged.Subscribe(level =>
                _fitnessMachineControlPoint.MaximumResistanceLevel = level ?? 0);

            // Target speeds are scaled by 0.01, so a raw 2000 makes CalibrateReadySpeed 20.
            _fitnessMachineControlPoint.TargetSpeedLowUpdated
                .Where(value => value != null)
                .Subscribe(value => _calibrateReadySpeedSubject.OnNext((value ?? 0) * 0.01f));

            _fitnessMachineControlPoint.TargetSpeedHighUpdated
                .Where(value => value != null)
                .Subscribe(value => _calibrateReadySpeedSubject.OnNext((value ?? 0) * 0.01f));

            // Readiness is mirrored into this class's own subject so DoCalibrationComplete and
            // DoCalibrationFailure can reset it to false themselves.
            _fitnessMachineControlPoint.IsCalibrationReady.Subscribe(isReady => _isCalibrationReady.OnNext(isReady));
            // Status results from the control point decide between calibration completion and
            // failure in CalibrationResult.
            _fitnessMachineControlPoint.SpindownResultResult.Subscribe(CalibrationResult);

            Characteristics = new List<ICharacteristic>
            {
                fitnessMachineFeature,
                fitnessMachineStatus,
                _ftmsIndoorBikeData,
                ftmsSupportedResistanceLevelRange,
                _fitnessMachineControlPoint
            };
            // Goes through SetWheelCircumference, which stores the field and reassigns the
            // parser's circumference.
            WheelCircumference = circumference;

            // The control point is connected on entering Connected and disconnected on every other
            // state change.
            DeviceStateChanged
                .Where(_ => State == DeviceState.Connected)
                .Subscribe(_ => { _fitnessMachineControlPoint.Connect(); });

            DeviceStateChanged
                .Where(_ => State != DeviceState.Connected)
                .Subscribe(_ => { _fitnessMachineControlPoint.Disconnect(); });
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();

            // Failing an active calibration here completes any pending spindown request with a
            // failure result instead of leaving it waiting.
            if (IsCalibrating)
            {
                DoCalibrationFailure();
            }
        }

        public string SourceString => Name;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            set => SetWheelCircumference(value);
        }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => PowerUpdatedSubject;
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => CadenceUpdatedSubject;

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => SpeedUpdatedSubject;

        /// <summary>
        /// Keeps the field and the parser in step; CalculateSpeed reads the field through
        /// WheelCircumference.
        /// </summary>
        public virtual void SetWheelCircumference(double value)
        {
            _wheelCircumference = value;
            _ftmsIndoorBikeData.WheelCircumference = value;
        }

        /// <summary>
        /// Divides the circumference by a factor chosen from the exact device name; unmatched names
        /// return the input unchanged.
        /// </summary>
        private double GetAdjustedCircumference(double cicrumference)
        {
            var adjustedCircumference = cicrumference;
            
            // Kickr T-1000
            if (Name == "TM")
            {
                // 62cm / 1100mm
                adjustedCircumference /= 17.6;
            }
            // Kickr v5, v4, v3
            else if (Name == "RX" || Name == "RM")
            {
                // 20.86in / 53cm
                adjustedCircumference /= 25.34;
            }
            // Direto
            else if (Name == "DI")
            {
                // 4.87in / 12.38cm
                adjustedCircumference /= 12.1;
            }

            return adjustedCircumference;
        }

        /// <summary>
        /// Scales the raw value by 0.01 and by the ratio of the given circumference to the default,
        /// truncating toward zero in the ulong cast.
        /// </summary>
        private static ulong CalculateSpeed(ushort speed, double wheelCircumference)
        {
            return (ulong) (speed * 0.01 * wheelCircumference / SpeedDeviceConstants.DefaultWheelCircumference);
        }

        public TrainerMode[] SupportedModes => new[] {TrainerMode.Erg, TrainerMode.Resistance};

        public ITrainerMode CurrentTrainerMode { get; private set; }

        /// <summary>
        /// Name "DR" gets resistance scale 0.1; every other name gets 0.5.
        /// </summary>
        public ITrainerMode DefaultTestMode => 
            Name == "DR" ? (ITrainerMode)new ResistanceMode(0.1f) : new ResistanceMode(0.5f);

        public int TrainerTimeOffset => 1;

        public ushort DefaultErgPower => 50;

        /// <summary>
        /// A null mode is ignored; otherwise the mode is handed this device to apply itself, then
        /// recorded and announced on TrainerModeChanged.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            if (trainerMode == null) return;

            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        /// <summary>
        /// Sends the power as a signed 16-bit load; unlike SetTrainerMode, it does not emit
        /// TrainerModeChanged.
        /// </summary>
        public void SetErgMode(IErgMode ergMode)
        {
            _fitnessMachineControlPoint.SetLoad((short) ergMode.Power);
            CurrentTrainerMode = ergMode;
        }

        /// <summary>
        /// Standard mode sends nothing to the control point and leaves CurrentTrainerMode
        /// unchanged.
        /// </summary>
        public void SetStandardMode(IStandardMode standardMode)
        {
        }

        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            _fitnessMachineControlPoint.SetResistanceMode((float) resistanceMode.Scale);
            CurrentTrainerMode = resistanceMode;
        }

        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Mode changes are handled on the task pool scheduler and re-read
            // deviceController.TrainerMode instead of using the emitted value.
            yield return deviceController.TrainerModeChanged
                .ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
                .Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));

            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        #region Calibrations

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // Assigning the same value again emits nothing, so listeners only see transitions.
                if (_isCalibrating == value) return;
                _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public DateTime LastCalibration { get; private set; }

        public bool? IsCalibrationSupported { get; private set; }

        /// <summary>
        /// Always reads 0 and discards writes.
        /// </summary>
        public int? Offset { get => 0; set { } }

        public float CalibrateReadySpeed => _calibrateReadySpeedSubject.Value;
        public IObservable<float> CalibrateReadySpeedChanged => _calibrateReadySpeedSubject;

        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;

        /// <summary>
        /// Uses the same subject as SpindownCompleted, exposed under the broader result interface;
        /// CalibrationFailure likewise shares SpindownFailure's subject.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;

        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailedSubject;

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        /// <summary>
        /// A call made while calibrating is ignored; the returned progress stream is not kept here
        /// and is only published through SpindownRequested.
        /// </summary>
        public void Calibrate()
        {
            if (IsCalibrating)
            {
                return;
            }

            RequestSpindown();
        }

        public void CancelCalibration()
        {
            DoCalibrationFailure();
        }

        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            // The flag is set before the stream is built, so a second Calibrate call returns early
            // even before the control point responds.
            IsCalibrating = true;

            var request = Observable.Create<ISpindownUpdate>(observer =>
            {
                _fitnessMachineControlPoint.StartSpindownCalibration();

                observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.Requested });

                // Only the first ready signal moves the status to InProgress.
                var calibrationReady = _fitnessMachineControlPoint.IsCalibrationReady
                    .Where(ready => ready)
                    .FirstAsync()
                    .Subscribe(_ => observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.InProgress }));

                // Amb takes whichever of the completed or failed result streams fires first; that
                // result finishes spindown on the control point and ends the progress stream.
                var completed = SpindownCompleted.Amb(SpindownFailure)
                    .FirstAsync()
                    .Subscribe(result =>
                    {
                        _fitnessMachineControlPoint.FinishSpindownCalibration();
                        observer.OnNext(new SpindownUpdate { Result = result, Status = SpindownUpdateStatus.Completed });
                        observer.OnCompleted();
                    });

                // Runs when the stream ends or its subscription is disposed, finishing spindown
                // and dropping both inner subscriptions.
                return Disposable.Create(() =>
                {
                    _fitnessMachineControlPoint.FinishSpindownCalibration();
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            })
            .Replay(1);

            request.Connect();

            _spindownRequested.OnNext(request);

            return request;
        }

        /// <summary>
        /// Only tells the control point to finish; IsCalibrating and the result subjects are left
        /// as they are.
        /// </summary>
        public void CancelSpindown()
        {
            _fitnessMachineControlPoint.FinishSpindownCalibration();
        }

        private void CalibrationResult(CalibrationStatus status)
        {
            // Statuses other than Success and Failure are ignored.
            switch (status)
            {
                case CalibrationStatus.Success:
                    DoCalibrationComplete();
                    break;
                case CalibrationStatus.Failure:
                    DoCalibrationFailure();
                    break;
            }
        }

        /// <summary>
        /// Only success updates LastCalibration, which is taken in UTC and copied into the
        /// published result.
        /// </summary>
        private void DoCalibrationComplete()
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            _calibrationCompletedSubject.OnNext(
                new SpindownResult {Status = CalibrationStatus.Success, Updated = LastCalibration}
            );
        }

        /// <summary>
        /// Unlike completion, this leaves LastCalibration unchanged; it is also reached from
        /// CancelCalibration and on leaving the connected state.
        /// </summary>
        private void DoCalibrationFailure()
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _calibrationFailedSubject
                .OnNext(new SpindownResult
                {
                    Status = CalibrationStatus.Failure
                });
        }
        #endregion
    }
}
