/*
 * Recognizes ANT responses from a smart trainer and models it as a device with calibration,
 * trainer modes, speed and power. KickrHandler accepts extended data responses with device type 11
 * and transmission type 165, and creates a KickrDevice. Each incoming page goes to the first
 * registered page handler that accepts its first payload byte, and that handler is given the
 * device itself. Calibration runs as a spindown: RequestSpindown marks the device calibrating,
 * queues a calibrate command and completes on the first success or failure result. Trainer modes
 * flow from the DeviceController into the Set...Mode methods, which queue mode commands on the
 * device's ANT channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.ANT.Commands;
using ElneTia.Devices.Platform.ANT.Interfaces;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Platform.ANT.Pages;
using ElneTia.Devices.Platform.ANT.Pages.CalibrationPages;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Logging;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Interfaces;
using static ElneTia.Devices.Client.DeviceController;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class KickrHandler : AbstractAntHandler
    {
        #region Overrides of AbstractAntHandler

        public override bool CanHandle(AntResponse response)
        {
            var extendedResponse = response as IExtendedAntResponse;
            if (extendedResponse == null) return false;
            // Both the device type and the transmission type must match; device type 11 with any
            // other transmission type is rejected here.
            if (extendedResponse.AntChannelId.DeviceTypeId != 11) return false;
            if (extendedResponse.AntChannelId.TransmissionTypeId != 165) return false;
            return response is IDataAntResponse;
        }

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id)
        {
            return new KickrDevice(sharedParams, id);
        }

        #endregion
    }

    public class KickrDevice : AbstractAntNonAndroidDevice, IKickrCalibratable, ISpeedCalibratable, IHasWheelCircumference, ISpindownCalibratable, IOffsetCalibratable, ITrainerDevice
    {
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
        public ISubject<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdatedSubject => _speedUpdatedSubject;
        private readonly IActionTracker _actionTracker;
        /// <summary>
        /// Starting value until a status page reports a different speed, at which point
        /// DoCalibrationStatus replaces it and notifies CalibrateReadySpeedChanged.
        /// </summary>
        private float _calibrationReadySpeed = 38.62f;
        private readonly ISubject<float> _calibrationReadySpeedSubject = new Subject<float>();
        /// <summary>
        /// Every spindown started by RequestSpindown, including the delayed failure used when no
        /// channel exists, is published here so other observers can follow it.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();
        readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        protected readonly ISubject<bool> IsCalibrationReadySubject = new Subject<bool>();
        protected readonly ISubject<IKickrCalibrationResult> CalibrationFailureSubject = new Subject<IKickrCalibrationResult>();
        protected readonly ISubject<IKickrCalibrationResult> CalibrationCompletedSubject = new Subject<IKickrCalibrationResult>();
        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
        /// <summary>
        /// Backing field for IsCalibrating; change it only through the property so
        /// IsCalibratingChanged fires.
        /// </summary>
        private bool _isCalibrating;
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();


        public KickrDevice(SharedCreationParameters sharedParams, string id)
            : base(sharedParams, id, "Wahoo KICKR", SensorType.KickrTrainer, DeviceCategory.Trainer, true)
        {
            _actionTracker = sharedParams.ActionTracker;
            WheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;
            // Order matters: HandlePage uses the first handler whose CanHandle accepts the page,
            // so KickrPageHandler takes precedence over CalibrationPageHandler when both accept.
            PageHandlers.Add(new KickrPageHandler());
            PageHandlers.Add(new CalibrationPageHandler());
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // Leaving the connected state mid-calibration ends it as a failure with a default
            // result, so a pending RequestSpindown still receives an outcome.
            if (IsCalibrating)
            {
                DoCalibrationFailure(default);
            }
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // This is an iterator, so DeviceDataMonitor is only assigned when the caller
            // enumerates; it is yielded first so it exists before the subscriptions below use it
            // and is disposed with them.
            yield return DeviceDataMonitor = new DeviceDataMonitor(this, _actionTracker);

            //send to data monitor
            yield return SpeedUpdated.Subscribe(DeviceDataMonitor.Updated);
            yield return PowerUpdated.Subscribe(DeviceDataMonitor.Updated);


            // Mode changes are handled on a task-pool scheduler, so sending the mode command does
            // not run on the thread that raised the change.
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ =>
            {
                // when the mode changes, send to the device
                SetTrainerMode(deviceController);
            });

            // Send updates to the DeviceController so that it can notify the application of the change.
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        public string SourceString => "Kickr (ANT+)";

        #region Overrides of AbstractAntHandler

        internal void DoCalibrationSuccess(IKickrCalibrationResult result)
        {
            // A success arriving when no calibration is running, for example after a cancel or
            // failure, is ignored.
            if (!IsCalibrating)
            {
                return;
            }
            // Ready and calibrating are cleared before OnCalibrationSuccess and the completed
            // notification, so subscribers already see the final state.
            IsCalibrationReadySubject.OnNext(false);
            IsCalibrating = false;
            OnCalibrationSuccess(result);
            CalibrationCompletedSubject.OnNext(result);
        }

        public bool IsCadenceValid { get; internal set; }

        public IObservable<IKickrCalibrationResult> KickrCalibrationCompleted => CalibrationCompletedSubject;
        /// <summary>
        /// Spindown views of the calibration streams; each result is converted by
        /// SpindownResultFactory.Create for each subscriber.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted => KickrCalibrationCompleted.Select(SpindownResultFactory.Create);
        public IObservable<IKickrCalibrationResult> KickrCalibrationFailure => CalibrationFailureSubject;
        public IObservable<ISpindownResult> SpindownFailure => KickrCalibrationFailure.Select(SpindownResultFactory.Create);
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => SpeedUpdatedSubject;

        public float CalibrateReadySpeed => _calibrationReadySpeed;

        public IObservable<float> CalibrateReadySpeedChanged => _calibrationReadySpeedSubject;

        public void DoCalibrationRequestResponse(byte[] dataPayload)
        {
            // Ignored when no calibration is running.
            if (!IsCalibrating)
            {
                return;
            }
            IsCalibrationReadySubject.OnNext(false);
            var response = new KickrCalibrationRequestResponse(dataPayload);
            // Only a Failure status counts as failure; every other status is treated as success.
            if (response.Status == CalibrationStatus.Failure)
            {
                DoCalibrationFailure(response);
            }
            else
            {
                DoCalibrationSuccess(response);
            }
            IsCalibrating = false;
        }

        public void DoCalibrationStatus(byte[] dataPayload)
        {
            var status = new KickrCalibrationStatus(dataPayload);
            // Changes below 0.001 are ignored so repeated status pages do not re-notify: 38.62
            // then 38.6205 is dropped, while 38.62 then 38.7 is published.
            if (Math.Abs(_calibrationReadySpeed - status.Speed) < 0.001) return;
            _calibrationReadySpeed = status.Speed;
            _calibrationReadySpeedSubject.OnNext(_calibrationReadySpeed);
        }
        public void Calibrate()
        {
            // A second call while calibrating is ignored; otherwise the returned observable is
            // discarded here, though it still reaches observers through SpindownRequested.
            if (IsCalibrating) return;
            RequestSpindown();
        }

        public void CancelCalibration()
        {
            // DoCalibrationFailure has no IsCalibrating guard, so cancelling publishes a failure
            // with a default result even when no calibration is running.
            DoCalibrationFailure(default);
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            var channel = AntChannelTracker.GetChannelFor(Id);
            // Without a channel no command can be sent, so the caller gets a delayed failure
            // observable and IsCalibrating stays unchanged.
            if (channel == null)
            {
                TrackingLastFileLogger.Log("RequestSpindown will fail since the device has no channel.", GetType().Name, default);
                var result = SpindownUtil.CreateDelayedSpindownFailure(_deviceScheduler);
                _spindownRequested.OnNext(result);
                return result;
            }
            // Set before the command is built because DoCalibrationSuccess and
            // DoCalibrationRequestResponse ignore results while IsCalibrating is false.
            IsCalibrating = true;
            // The body runs once, at Connect below, and emits Requested, then InProgress when the
            // command reports success, then Completed carrying the first calibration result.
            var observable = Observable.Create<ISpindownUpdate>(observer =>
                {
                    var kickrCalibrateCommand = new KickrCalibrateCommand(channel.Value, AntConnector, AntHardwareConnector);
                    observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.Requested });
                    var success = kickrCalibrateCommand.Success.Subscribe(_ =>
                    {
                        IsCalibrationReadySubject.OnNext(true);
                        observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.InProgress });
                    });
                    var error = kickrCalibrateCommand.Error.Subscribe(_ =>
                    {
                        // A command error ends the observable with an exception instead of a
                        // Completed update.
                        IsCalibrating = false;
                        observer.OnError(new CalibrationRequestFailedException());
                    });
                    // Amb follows whichever of the success and failure streams produces first, and
                    // FirstAsync stops after one result, so each spindown completes on a single
                    // outcome.
                    var completed = SpindownCompleted.Amb(SpindownFailure).FirstAsync().Subscribe(result =>
                    {
                        observer.OnNext(new SpindownUpdate { Result = result, Status = SpindownUpdateStatus.Completed });
                        observer.OnCompleted();
                    });
                    // The command is queued only after all three subscriptions exist, so an early
                    // success, error or result is not missed.
                    ANTCommandQueue.Enqueue(kickrCalibrateCommand);
                    // Disposal only detaches these subscriptions; it does not cancel the queued
                    // command.
                    return Disposable.Create(() =>
                    {
                        success.Dispose();
                        error.Dispose();
                        completed.Dispose();
                    });
                })
                .Replay(1);
            observable.Connect();
            _spindownRequested.OnNext(observable);
            return observable;
        }

        public void CancelSpindown()
        {
            //do nothing
        }

        public ushort DefaultErgPower => 50;

        private void SetTrainerMode(IDeviceController deviceController)
        {
            // Copies the controller's mode; if one is set it is applied, otherwise the
            // controller's mode is set to Erg at DefaultErgPower (50) and nothing is sent from
            // here.
            CurrentTrainerMode = deviceController.TrainerMode;
            if (CurrentTrainerMode != null)
            {
                SetTrainerMode(CurrentTrainerMode);
                return;
            }
            deviceController.TrainerMode = new Client.TrainerModes.ErgMode(DefaultErgPower);
        }

        /// <summary>
        /// This function is used by Agent to set the mode. It is specifically here because TrainerModes don't know what devices they can set,
        /// so it goes ITrainerMode -> IDeviceController -> SetTrainerMode(ITrainerMode mode) -> Set<Type>Mode(<Type>Mode mode).
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            if (trainerMode == null)
            {
                return;
            }
            // The mode object dispatches back to the matching Set...Mode method; the change is
            // announced even when that method sent nothing because no channel was open.
            trainerMode.SetMode(this);
            _trainerModeChangedSubject.OnNext(trainerMode);
        }
        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;
        public ITrainerMode CurrentTrainerMode { get; set; }

        public ITrainerMode DefaultTestMode => new Client.TrainerModes.StandardMode(StandardLevel.One);

        public int TrainerTimeOffset => 3;

        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Resistance, TrainerMode.Standard };

        /// <summary>The KICKR sends no cadence over ANT.</summary>
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => Observable.Never<IDeviceUpdate<ICadenceDevice, int?>>();

        public void LogSetTrainerMode(ITrainerMode trainerMode)
        {
        }

        public void SetErgMode(IErgMode mode)
        {
            // Each Set...Mode method does nothing, not even record CurrentTrainerMode, when the
            // device has no channel; otherwise it records the mode and queues the matching
            // command.
            var channel = AntChannelTracker.GetChannelFor(Id);
            if (channel == null) return;
            CurrentTrainerMode = mode;
            ANTCommandQueue.Enqueue(new KickrErgModeCommand(channel.Value, AntConnector, AntHardwareConnector) { TargetPower = mode.Power });
        }
        public void SetStandardMode(IStandardMode mode)
        {
            var channel = AntChannelTracker.GetChannelFor(Id);
            if (channel == null) return;
            CurrentTrainerMode = mode;
            ANTCommandQueue.Enqueue(new KickrStandardModeCommand(channel.Value, AntConnector, AntHardwareConnector) { Level = (ushort)mode.Level });
        }
        public void SetResistanceMode(IResistanceMode mode)
        {
            var channel = AntChannelTracker.GetChannelFor(Id);
            if (channel == null) return;
            CurrentTrainerMode = mode;
            ANTCommandQueue.Enqueue(new KickrResistanceModeCommand(channel.Value, AntConnector, AntHardwareConnector) { TotalResistance = mode.Scale });
        }

        public void UpdateSpeed(double? speed)
        {
            // Speed is published in any state, unlike UpdatePower, which requires the connected
            // state.
            _speedUpdatedSubject.OnNext(GenerateSpeedUpdate(this, speed));
        }

        public double WheelCircumference { get; set; }
        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }

        public override ushort Period => 8182;

        public override void RegisterController(IDeviceController deviceController)
        {
            base.RegisterController(deviceController);
            // After base registration the controller's current mode, or a default Erg mode, is
            // applied right away.
            SetTrainerMode(deviceController);
        }
        public IObservable<bool> IsCalibrationReady => IsCalibrationReadySubject;
        internal void DoCalibrationFailure(IKickrCalibrationResult result)
        {
            // No IsCalibrating guard here, so a failure is always published, and ready and
            // calibrating are cleared first.
            IsCalibrationReadySubject.OnNext(false);
            IsCalibrating = false;
            CalibrationFailureSubject.OnNext(result);
        }

        public IObservable<ICalibrationResult> CalibrationFailure => CalibrationFailureSubject;

        public IObservable<ICalibrationResult> CalibrationCompleted => CalibrationCompletedSubject;

        /// <summary>
        /// Called from DoCalibrationSuccess after calibrating is cleared; it records the UTC time
        /// and copies the result's offset, so overrides should keep the base call to keep these
        /// values set.
        /// </summary>
        protected virtual void OnCalibrationSuccess(IKickrCalibrationResult result)
        {
            LastCalibration = DateTime.UtcNow;
            Offset = result.Offset;
        }

        public virtual IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdatedSubject;

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // Setting the same value does nothing, so IsCalibratingChanged only fires on real
                // transitions.
                if (_isCalibrating == value) return;
                _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        public DateTime LastCalibration { get; protected set; }
        public int? Offset { get; set; }

        #endregion

        #region Overrides of AbstractAntNonAndroidDevice

        public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
        {
            // Routing is by the first payload byte; a payload that no handler accepts is dropped.
            PageHandlers.FirstOrDefault(h => h.CanHandle(antResponse, dataPayload[0]))?.Handle(antResponse, dataPayload, this);
        }

        #endregion

        #region Overrides of AbstractAntNonAndroidDevice

        public virtual void UpdatePower(int? power)
        {
            // Power readings are dropped unless the device is connected.
            if (State != DeviceState.Connected) return;
            _powerUpdatedSubject.OnNext(GeneratePowerUpdate(this, power));
        }

        public virtual bool? IsCalibrationSupported => true;

        #endregion
    }
}
