/*
 * Wraps a fitness machine reached through a Bluegiga adapter as a power, cadence, speed and
 * trainer device with spindown calibration. The constructor builds five characteristic objects and
 * wires their observables together. Bike data becomes power, speed and cadence updates. Resistance
 * ranges and target speeds feed the control point, and spindown results drive the calibration
 * state. Trainer modes reach the control point through SetErgMode and SetResistanceMode.
 * Calibration runs through RequestSpindown and ends on a device result, a cancel or a drop of the
 * connection, all reported through the same completion and failure subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;
using Device = ElneTia.Devices.Client.Interfaces.Enum.DeviceCategory;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class Ftms : AbstractBluegigaDevice, IRequiresWheelCircumference, IPowerDevice, ICadenceDevice, ITrainerDevice, IFtmsCalibratable
    {
        private readonly FtmsFitnessMachineControlPoint _fitnessMachineControlPoint;
        private readonly FtmsIndoorBikeData _ftmsIndoorBikeData;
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
        /// Starts false and changes only through the IsCalibrating setter, which publishes real
        /// changes only.
        /// </summary>
        private readonly ISubject<bool> _isCalibratingChangedSubject = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Mirrors the control point's ready signal and is forced back to false when a calibration
        /// completes or fails.
        /// </summary>
        private readonly ISubject<bool> _isCalibrationReady = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Speed to reach before a spindown. It starts at 20 and is replaced by any non-null target
        /// speed the control point reports, scaled by 0.01, so 2500 becomes 25.
        /// </summary>
        private readonly BehaviorSubject<float> _calibrateReadySpeedSubject = new(20f);

        private readonly ISubject<ISpindownResult> _calibrationCompletedSubject = new Subject<ISpindownResult>();
        private readonly ISubject<ISpindownResult> _calibrationFailedSubject = new Subject<ISpindownResult>();
        /// <summary>
        /// Each RequestSpindown call publishes its own progress sequence here, so other observers
        /// can follow a spindown they did not start.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();

        public Ftms(string deviceId, string name, IDeviceService deviceService, IBluegigaAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler) : base(deviceId, deviceService, hardwareConnector, name,
            SensorType.Trainer, Device.Trainer, deviceScheduler)
        {
            var features = new FtmsFitnessMachineFeature();
            // Spindown support stays null until the feature characteristic reports it; each report
            // republishes the device information so listeners see the new flag.
            features.IsSpinDownControlSupported.Subscribe(isSupported =>
            {
                IsCalibrationSupported = isSupported;
                DeviceInformationChangedSubject.OnNext(DeviceInformation);
            });

            var fitnessMachineStatus = new FtmsFitnessMachineStatus();

            _fitnessMachineControlPoint = new FtmsFitnessMachineControlPoint(deviceScheduler.GetTaskPoolScheduler(), fitnessMachineStatus);

            // The default circumference is scaled by a per-name divisor before the bike data
            // object is built, and the same adjusted value becomes WheelCircumference at the end
            // of the constructor.
            var adjustedCircumference = GetAdjustedCircumference(SpeedDeviceConstants.DefaultWheelCircumference);
            _ftmsIndoorBikeData = new FtmsIndoorBikeData(adjustedCircumference);
            _ftmsIndoorBikeData.InstantPowerUpdated.Subscribe(power =>
                PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));

            // Raw speed is converted by CalculateSpeed and narrowed to ushort; a null reading
            // passes through as a null update.
            _ftmsIndoorBikeData.InstantSpeedUpdated.Subscribe(speed =>
                SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed != null ? (ushort) CalculateSpeed(speed.Value, WheelCircumference) : (double?) null)));

            // Raw cadence is halved and rounded; for example 181 gives 90.5, which Math.Round
            // takes to the even value 90.
            _ftmsIndoorBikeData.InstantCadenceUpdated.Subscribe(
                cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence != null ? (int) Math.Round(cadence!.Value * .5) : (int?) null)));

            var ranges = new FtmsSupportedResistanceLevelRange();
            // A null level from the range characteristic is stored on the control point as 0.
            ranges.MinimumResistanceLevelChanged.Subscribe(
                level => _fitnessMachineControlPoint.MinimumResistanceLevel = level ?? 0);
            ranges.MaximumResistanceLevelChanged.Subscribe(
                level => _fitnessMachineControlPoint.MaximumResistanceLevel = level ?? 0);

            _fitnessMachineControlPoint.TargetSpeedLowUpdated.Where(value => value != null)
                .Subscribe(value => _calibrateReadySpeedSubject.OnNext((value ?? 0) * .01f));
            _fitnessMachineControlPoint.TargetSpeedHighUpdated.Where(value => value != null)
                .Subscribe(value => _calibrateReadySpeedSubject.OnNext((value ?? 0) * .01f));

            _fitnessMachineControlPoint.IsCalibrationReady.Subscribe(isReady => _isCalibrationReady.OnNext(isReady));

            // Success and failure statuses go to DoCalibrationComplete and DoCalibrationFailure;
            // any other status is ignored.
            _fitnessMachineControlPoint.SpindownResultResult
                .Subscribe(CalibrationResult);

            Characteristics = new List<ICharacteristic>
            {
                features, fitnessMachineStatus, _ftmsIndoorBikeData, ranges, _fitnessMachineControlPoint
            };

            WheelCircumference = adjustedCircumference;

            // Each state change into Connected connects the control point, and each change that
            // leaves any other state current disconnects it, so Disconnect can run several times
            // in a row.
            DeviceStateChanged
                .Where(_ => State == DeviceState.Connected)
                .Subscribe(_ => 
                    _fitnessMachineControlPoint.Connect());
    
            DeviceStateChanged
                .Where(_ => State != DeviceState.Connected)
                .Subscribe(_ => 
                    _fitnessMachineControlPoint.Disconnect());
        }

        /// <summary>
        /// A calibration still running when the connection drops is ended as a failure, so anything
        /// waiting on the spindown result still gets one.
        /// </summary>
        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();

            if (IsCalibrating)
                DoCalibrationFailure();
        }

        #region IRequiresWheelCircumference
        public string SourceString => Name;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            set => SetWheelCircumference(value);
        }
        #endregion

        #region IPowerDevice
        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => PowerUpdatedSubject;
        #endregion

        #region ICadenceDevice
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => CadenceUpdatedSubject;
        #endregion

        #region ISpeedDevice
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => SpeedUpdatedSubject;
        #endregion

        #region IRequiresWheelCircumference
        /// <summary>
        /// Keeps the stored value and the bike data object's copy in step; the value is used as
        /// given, without the per-name adjustment applied in the constructor.
        /// </summary>
        public virtual void SetWheelCircumference(double value)
        {
            _wheelCircumference = value;
            _ftmsIndoorBikeData.WheelCircumference = value;
        }

        /// <summary>
        /// Only the names TM, RX, RM and DI change the value; for example DI gives the input
        /// divided by 12.1, and any other name returns the input unchanged.
        /// </summary>
        private double GetAdjustedCircumference(double cicrumference)
        {
            double adjustedCircumference = cicrumference;

            if (Name == "TM")
                adjustedCircumference = adjustedCircumference / 17.6;
            else if (Name == "RX" || Name == "RM")
                adjustedCircumference = adjustedCircumference / 25.34;
            else if (Name == "DI")
                adjustedCircumference = adjustedCircumference / 12.1;

            return adjustedCircumference;
        }

        /// <summary>
        /// Scales the raw speed by 0.01 and by the ratio of the given circumference to the default;
        /// a speed of 2500 with the default circumference gives 25, and the cast drops any
        /// fraction.
        /// </summary>
        private static ulong CalculateSpeed(ushort speed, double wheelCircumference)
        {
            return (ulong) (speed * .01 *
                            wheelCircumference /
                            SpeedDeviceConstants.DefaultWheelCircumference);
        }
        #endregion

        #region ITrainerDevice
        public TrainerMode[] SupportedModes => new[] {TrainerMode.Erg, TrainerMode.Resistance};
        public ITrainerMode CurrentTrainerMode { get; private set; }

        /// <summary>
        /// A device named DR gets a resistance scale of 0.1 and every other device 0.5; each read
        /// makes a new instance.
        /// </summary>
        public ITrainerMode DefaultTestMode =>
            Name == "DR"
                ? new ResistanceMode(.1f)
                : new ResistanceMode(.5f);

        public int TrainerTimeOffset => 1;

        public ushort DefaultErgPower => 50;

        /// <summary>
        /// A null mode is ignored. SetMode is called with this device before the mode is recorded
        /// as current and announced on TrainerModeChanged.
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

        /// <summary>
        /// Sends the requested power, narrowed to short, as the control point load.
        /// </summary>
        public void SetErgMode(IErgMode ergMode)
        {
            _fitnessMachineControlPoint.SetLoad((short) ergMode.Power);

            CurrentTrainerMode = ergMode;
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
        }

        /// <summary>
        /// Passes the mode's scale straight to the control point.
        /// </summary>
        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            _fitnessMachineControlPoint.SetResistanceMode(resistanceMode.Scale);

            CurrentTrainerMode = resistanceMode;
        }

        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }

        /// <summary>
        /// Yields four subscriptions tying this device to the controller. Trainer mode changes are
        /// handled on the task pool scheduler and read the controller's current TrainerMode, not
        /// the emitted value.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
                .Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }
        #endregion

        #region IFtmsCalibratable
        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // Publishes only on a real change, so setting the same value twice raises one
                // event.
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public DateTime LastCalibration { get; private set; }
        public bool? IsCalibrationSupported { get; private set; }

        public int? Offset
        {
            get => 0;
            set {}
        }

        public float CalibrateReadySpeed => _calibrateReadySpeedSubject.Value;

        public IObservable<float> CalibrateReadySpeedChanged => _calibrateReadySpeedSubject;
        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;
        /// <summary>
        /// The spindown and calibration views share the same two subjects, so each result reaches
        /// subscribers of either view.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;
        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailedSubject;
        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailedSubject;
        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        /// <summary>
        /// Does nothing while a calibration is already running, so a second call cannot start an
        /// overlapping spindown.
        /// </summary>
        public void Calibrate()
        {
            if (IsCalibrating)
                return;

            RequestSpindown();
        }

        /// <summary>
        /// Publishes a failure, which also ends any pending RequestSpindown sequence, since that
        /// sequence waits for the first completed or failed result.
        /// </summary>
        public void CancelCalibration()
        {
            DoCalibrationFailure();
        }

        /// <summary>
        /// Marks calibration as running and returns a progress sequence: Requested, then InProgress
        /// once the control point is ready, then Completed with the result. Replay(1) with the
        /// immediate Connect starts the spindown now, without waiting for a subscriber, and lets
        /// late subscribers see the latest update.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;

            var reqSub = Observable.Create<ISpindownUpdate>(observer =>
            {
                // Subscribed before the spindown starts, so a ready signal raised by the start
                // call is not missed; FirstAsync keeps only the first true value.
                var calibrationReady = _fitnessMachineControlPoint.IsCalibrationReady
                    .Where(ready => ready)
                    .FirstAsync()
                    .Subscribe(_ =>
                        observer.OnNext(
                            new SpindownUpdate {Status = SpindownUpdateStatus.InProgress}));

                _fitnessMachineControlPoint.StartSpindownCalibration();
                observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.Requested});

                // Amb takes whichever of success or failure arrives first, so a single result ends
                // the sequence whether it came from the device, a cancel or a disconnect.
                var completed = SpindownCompleted.Amb(SpindownFailure).FirstAsync().Subscribe(result =>
                {
                    _fitnessMachineControlPoint.FinishSpindownCalibration();
                    observer.OnNext(new SpindownUpdate {Result = result, Status = SpindownUpdateStatus.Completed});
                    observer.OnCompleted();
                });

                // Cleanup finishes the spindown on the control point and drops both inner
                // subscriptions.
                return Disposable.Create(() =>
                {
                    _fitnessMachineControlPoint.FinishSpindownCalibration();
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);

            reqSub.Connect();
            _spindownRequested.OnNext(reqSub);

            return reqSub;
        }

        /// <summary>
        /// Only tells the control point to finish; unlike CancelCalibration it publishes no
        /// failure, so IsCalibrating keeps its value.
        /// </summary>
        public void CancelSpindown()
        {
            _fitnessMachineControlPoint.FinishSpindownCalibration();
        }

        private void CalibrationResult(CalibrationStatus status)
        {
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
        /// Clears the ready flag and running state before publishing, so subscribers already see
        /// calibration as finished; the result carries the UTC completion time.
        /// </summary>
        private void DoCalibrationComplete()
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            _calibrationCompletedSubject.OnNext(new SpindownResult
                {Updated = LastCalibration, Status = CalibrationStatus.Success});
        }

        /// <summary>
        /// Same order as DoCalibrationComplete, but with no timestamp, and LastCalibration keeps
        /// its value.
        /// </summary>
        private void DoCalibrationFailure()
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _calibrationFailedSubject.OnNext(new SpindownResult {Status = CalibrationStatus.Failure});
        }
        #endregion
    }
}
