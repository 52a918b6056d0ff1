/*
 * Wraps an ANT+ fitness-equipment trainer on Android. Power, cadence and speed readings are pushed
 * through Rx subjects, and SubscribeToSubjects forwards them to the device controller. The first
 * manufacturer data received picks a product-specific behavior, which then adjusts power values,
 * answers whether calibration is supported and supplies the default test mode. Trainer mode
 * changes flow from the controller into CurrentTrainerMode by letting the mode object call back
 * into this device. Spindown calibration is a request/result cycle: RequestSpindown raises
 * IsCalibrating and emits a request, and DoSpindownResult later publishes success or failure,
 * which ends the update stream and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.HAL.AndroidAnt;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.ProductDifferences;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    /// <summary>
    ///     FE-C device interface.
    /// </summary>
    public class FecDevice : AbstractAntAndroidDevice, IFecCalibratable, IPowerDevice, ICadenceDevice, ISpeedDevice,
        IHasWheelCircumference, ITrainerDevice, IRequiresRiderWeight, IFecCalibrationResult
    {
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject =
            new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        /// <summary>
        /// Emits the new target speed in km/h whenever DoCalibrationStatus changes
        /// CalibrateReadySpeed.
        /// </summary>
        private readonly ISubject<float> _calibrationReadySpeedSubject = new Subject<float>();
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        /// <summary>
        /// Stays null until the first manufacturer data arrives; UpdatePower and DefaultTestMode
        /// still pass it to the product behavior while it is null.
        /// </summary>
        private ManufacturerDataPageContent _manufacturerData;
        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject =
            new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        /// <summary>
        /// Carries this device to listeners that start the spindown on the hardware; only
        /// RequestSpindown emits on it.
        /// </summary>
        private readonly ISubject<FecDevice> _spindownRequested = new Subject<FecDevice>();

        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdated =
            new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        [SuppressMessage("ReSharper", "InconsistentNaming")] private bool _isCalibrating;
        /// <summary>
        /// Starts as the default behavior and is replaced once manufacturer data identifies the
        /// product.
        /// </summary>
        private IProductBehavior _productSpecific = ProductBehaviors.Default;

        private ITrainerMode _trainerMode;

        private readonly ISubject<ITrainerMode> _trainerModeChanged = new Subject<ITrainerMode>();

        private readonly ISubject<double> _wheelCircumferenceChanged = new Subject<double>();

        private double _wheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;

        /// <summary>
        ///     Creates a new instance of the <see cref="FecDevice" /> class.
        /// </summary>
        /// <param name="sharedParams"></param>
        /// <param name="identityArgs"></param>
        public FecDevice(SharedCreationParameters sharedParams, IdentityArgs identityArgs) : base(sharedParams,
            identityArgs, Shared.Services.Interfaces.Enums.SensorType.FE, DeviceCategory.Trainer)
        {
            // Only the first manufacturer data is taken, so the product behavior is chosen once
            // per instance, and device information is re-published after that choice.
            ManufacturerData.FirstAsync().Subscribe(md =>
            {
                _manufacturerData = md;
                _productSpecific = ProductBehaviors.Find(md);
                TrackingLastFileLogger.Log($"IProductBehavior of type {_productSpecific.GetType().Name} selected.", GetType().Name);
                DeviceInformationChangedSubject.OnNext(DeviceInformation);
            });
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChanged;
        public ITrainerMode CurrentTrainerMode
        {
            get => _trainerMode;
            // Every assignment notifies TrainerModeChanged, even when the same mode is set again
            // or the value is null.
            private set
            {
                _trainerMode = value;
                _trainerModeChanged.OnNext(value);
            }
        }

        public ushort DefaultErgPower { get; } = 50;

        /// <summary>
        /// Delegated to the product behavior, which receives null manufacturer data until the first
        /// manufacturer page arrives.
        /// </summary>
        public ITrainerMode DefaultTestMode => _productSpecific.DefaultTestMode(_manufacturerData);

        public int MatchOffset { get; set; }

        public PowerMatch PowerMatch { get; set; }

        public TrainerMode[] SupportedModes => new[] {TrainerMode.Erg, TrainerMode.Resistance};

        public int TrainerTimeOffset { get; } = 2;

        public int? Offset { get; set; }

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // Only a real change is published, so repeated true or false assignments raise no
                // duplicate events.
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        /// <summary>
        /// Derived from the FE-C calibration streams, each result mapped through
        /// SpindownResultFactory.Create.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted =>
            FecCalibrationCompleted.Select(SpindownResultFactory.Create);

        public IObservable<ISpindownResult> SpindownFailure =>
            FecCalibrationFailure.Select(SpindownResultFactory.Create);

        public IObservable<IFecCalibrationResult> FecCalibrationCompleted => CalibrationCompletedSubject;
        public IObservable<IFecCalibrationResult> FecCalibrationFailure => CalibrationFailureSubject;
        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        public IObservable<ICalibrationResult> CalibrationFailure => CalibrationFailureSubject;
        public IObservable<ICalibrationResult> CalibrationCompleted => CalibrationCompletedSubject;
        public DateTime LastCalibration { get; }

        public bool? IsCalibrationSupported
        {
            get
            {
                // Null means unknown: without manufacturer data the product behavior is not asked.
                if (_manufacturerData == null)
                    return null;
                return _productSpecific.IsCalibrationSupported(_manufacturerData);
            }
        }

        public IObservable<bool> IsCalibrationReady => IsCalibrationReadySubject;

        protected readonly ISubject<IFecCalibrationResult> CalibrationFailureSubject =
            new Subject<IFecCalibrationResult>();

        protected readonly ISubject<IFecCalibrationResult> CalibrationCompletedSubject =
            new Subject<IFecCalibrationResult>();

        public readonly ISubject<bool> IsCalibrationReadySubject = new Subject<bool>();

        /// <summary>
        /// Target speed in km/h that the rider must reach before the spindown; starts at 32 and is
        /// changed only by DoCalibrationStatus.
        /// </summary>
        public float CalibrateReadySpeed { get; private set; } = 32.0f;

        public IObservable<float> CalibrateReadySpeedChanged => _calibrationReadySpeedSubject;

        public IObservable<FecDevice> SpindownRequested => _spindownRequested;

        /// <summary>
        /// Builds the spindown progress stream: Requested first, then InProgress when readiness is
        /// first signalled, then Completed with the first result. Amb keeps whichever of completion
        /// or failure emits first.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;
            _spindownRequested.OnNext(this);
            var readyUpdate = IsCalibrationReady
                .FirstAsync()
                .Select(ready => new SpindownUpdate {Status = SpindownUpdateStatus.InProgress});
            var resultUpdate = SpindownCompleted.Amb(SpindownFailure)
                .FirstAsync()
                .Select(result => new SpindownUpdate {Result = result, Status = SpindownUpdateStatus.Completed});
            var requestedUpdate = new SpindownUpdate {Status = SpindownUpdateStatus.Requested};
            // TakeUntil drops a ready signal that comes after a result, so InProgress never
            // follows Completed. Replay(1) with an immediate Connect makes the stream hot, so a
            // late subscriber still receives the latest status.
            var allUpdates = readyUpdate.TakeUntil(resultUpdate).Merge(resultUpdate)
                .StartWith(requestedUpdate)
                .Replay(1);
            allUpdates.Connect();
            // This internal subscription clears IsCalibrating once the stream ends after the first
            // result, even when the caller never subscribes.
            allUpdates.Finally(() => { IsCalibrating = false; }).Subscribe(_ => { });
            return allUpdates;
        }

        public void CancelSpindown()
        {
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // A disconnect during calibration is reported as a failed spindown, which completes
            // the pending stream and resets IsCalibrating.
            if (IsCalibrating)
                DoSpindownResult(false, null, null, null);
        }

        public void Calibrate()
        {
            RequestSpindown();
        }

        public void CancelCalibration()
        {
            // Publishes a failure result; DoSpindownResult ignores it when no calibration is
            // running.
            DoSpindownResult(false, null, null, null);
        }

        public void DoCalibrationStatus(float targetSpeedInMetersPerSecond)
        {
            if (!IsCalibrating)
                return;
            // Example: 8.89 m/s × 3600 / 1000 ≈ 32.0 km/h.
            var targetSpeedFeC = targetSpeedInMetersPerSecond * 60 * 60 / 1000; // convert from m/s to kmh
            // A change under 0.001 km/h is ignored, so listeners are not told the same target
            // twice.
            if (Math.Abs(CalibrateReadySpeed - targetSpeedFeC) < 0.001f)
                return;

            CalibrateReadySpeed = targetSpeedFeC;
            _calibrationReadySpeedSubject.OnNext(CalibrateReadySpeed);
        }

        /// <summary>
        /// Results arriving outside a calibration are dropped. Missing values become zero, and time
        /// is divided by 1000, so 2500 becomes 2.5.
        /// </summary>
        public void DoSpindownResult(bool success, int? time, double? temp, int? zeroOffset)
        {
            if (!IsCalibrating)
                return;

            var calibrationResult = new FecSpindownResult
            {
                Offset = zeroOffset ?? 0,
                Status = success ? CalibrationStatus.Success : CalibrationStatus.Failure,
                Time = (time ?? 0) / 1000.0f,
                Updated = DateTime.UtcNow
            };
            // The subject chosen here feeds SpindownCompleted or SpindownFailure, which ends the
            // stream built by RequestSpindown.
            if (success)
                CalibrationCompletedSubject.OnNext(calibrationResult);
            else
                CalibrationFailureSubject.OnNext(calibrationResult);
        }

        public void SetErgMode(IErgMode ergMode)
        {
            CurrentTrainerMode = ergMode;
        }

        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            CurrentTrainerMode = resistanceMode;
        }

        public void SetStandardMode(IStandardMode mode)
        {
        } //Not Supported

        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            // The mode object calls back into the matching Set*Mode method on this device; a null
            // mode is ignored.
            trainerMode?.SetMode(this);
        }

        /// <summary>
        /// Adopts the controller's mode and dispatches it. When the controller has none, null is
        /// first published on TrainerModeChanged and the controller is then given an Erg mode at
        /// DefaultErgPower, 50.
        /// </summary>
        private void SetTrainerMode(IDeviceController deviceController)
        {
            CurrentTrainerMode = deviceController.TrainerMode;

            if (CurrentTrainerMode != null)
                SetTrainerMode(CurrentTrainerMode);
            else
                deviceController.TrainerMode = new ErgMode(DefaultErgPower);
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Controller mode changes are handled on a task pool scheduler, and power, cadence and
            // speed updates are forwarded to the controller; the subscriptions are returned to the
            // caller.
            return new List<IDisposable>
            {
                deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ =>
                {
                    SetTrainerMode(deviceController);
                }),
                PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate),
                CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate),
                SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate)
            };
        }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdatedSubject;

        public string SourceString => Name;
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdated;

        public IObservable<double> WheelCircumferenceChanged => _wheelCircumferenceChanged;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            set
            {
                _wheelCircumference = value;
                _wheelCircumferenceChanged.OnNext(value);
            }
        }

        public double RiderWeight { get; set; }

        public DateTime Updated { get; }

        public CalibrationStatus Status { get; }

        /// <summary>
        /// Explicit interface implementation, separate from the public nullable Offset property.
        /// </summary>
        int IOffsetCalibrationResult<CalibrationStatus>.Offset { get; }
        public float Time { get; }

        public void UpdatePower(int? power)
        {
            // Power passes through the product behavior first and is published only while
            // connected; cadence below uses the same connected check.
            var powerUpdated = _productSpecific.Power(_manufacturerData, power);
            if (State == DeviceState.Connected)
                _powerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, powerUpdated));
        }

        public void UpdateCadence(int? cadence)
        {
            if (State == DeviceState.Connected)
                _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
        }

        public void UpdateSpeed(double? speedInMetersPerSecond)
        {
            // Unlike power and cadence, speed is published whatever the connection state,
            // converted from m/s to km/h; a null speed stays null.
            _speedUpdated.OnNext(
                DeviceController.GenerateSpeedUpdate(this, speedInMetersPerSecond?.MetersPerSecondToKmh()));
        }
    }

    /// <summary>
    /// Plain result object that DoSpindownResult fills and publishes.
    /// </summary>
    internal class FecSpindownResult : IFecCalibrationResult
    {
        public DateTime Updated { get; set; }

        public CalibrationStatus Status { get; set; }

        public int Offset { get; set; }

        public float Time { get; set; }
    }

    /// <summary>
    ///     Factory class used to create instances of a FE-C device for Android ANT.
    /// </summary>
    public class FecFactory : GenericDeviceFactory<FecDevice>
    {
        /// <summary>
        ///     Public constructor for <see cref="FecFactory" />.
        /// </summary>
        public FecFactory(Func<string, IDictionary<string, object>, FecDevice> factory) : base(
            "ANT+ Trainer", factory)
        {
        }

        /// <summary>
        /// Claims only devices whose ANT device type is 17.
        /// </summary>
        public override bool CanCreate(DeviceInfo deviceInfo)
        {
            // https://www.thisisant.com/developer/ant/ant-device-public-profiles/
            return deviceInfo.DeviceType == 17;
        }
    }
}
