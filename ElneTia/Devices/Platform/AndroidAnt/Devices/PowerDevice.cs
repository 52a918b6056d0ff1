/*
 * Represents an Android ANT power meter that also reports cadence, speed, pedal force angle, right
 * power balance and rider position. Platform code calls the Update methods; power, cadence and
 * speed are wrapped by DeviceController Generate methods and pushed on subjects, and
 * SubscribeToSubjects forwards all six streams to the controller. Zero calibration is a flag
 * raised by Calibrate and cleared by DoCalibrationSuccess or DoCalibrationFailure, each of which
 * then publishes the result, and leaving the Connected state fails any calibration in progress.
 * The product behavior that decides calibration support is chosen once, from the first
 * manufacturer data page.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.ProductDifferences;
using ElneTia.Devices.HAL.AndroidAnt;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    public class PowerDevice : AbstractAntAndroidDevice, IZeroCalibratable, IOffsetCalibratable,
        ICadenceDevice, ISpeedDevice, IHasWheelCircumference, IOptionalCadenceOnlyDevice, IPowerDevice,
        IPowerDeviceTrackingIfSpeedIsActuallyAvailable
    {
        readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        public PowerDevice(SharedCreationParameters sharedParams, IdentityArgs identityArgs, IDeviceDiscoveryTracking deviceDiscoveryTracking) : base(sharedParams, identityArgs, SensorType.PowerMeter, DeviceCategory.Power)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            // Only the first manufacturer data page is taken, so later pages never switch the
            // selected product behavior for this object. DeviceInformation is pushed again
            // afterward so listeners receive it once the product is known.
            ManufacturerData.FirstAsync().Subscribe(md =>
            {
                _manufacturerData = md;
                _productSpecific = ProductBehaviors.Find(md);

                TrackingLastFileLogger.Log("IProductBehavior of type " + _productSpecific.GetType().Name + " selected.", GetType().Name);

                DeviceInformationChangedSubject.OnNext(DeviceInformation);
            });
        }

        #region IPowerDevice implementation

        readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdated = new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        /// <summary>
        /// Called on main thread
        /// </summary>
        public void UpdatePower(int? power)
        {
            // Emits whatever the State is, while UpdateCadence and UpdateSpeed drop values unless
            // the device is Connected.
            _powerUpdated.OnNext(DeviceController.GeneratePowerUpdate(this, power));
        }

        /// <summary>
        /// Called on the main thread
        /// Rx event stream for overall power output
        /// </summary>
        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdated;

        #endregion

        #region IDevice implements

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();

            // Leaving Connected mid-calibration reports a failure with a null result, which also
            // clears IsCalibrating, so a calibration never stays pending after the device
            // disconnects.
            if (IsCalibrating)
                DoCalibrationFailure(null);
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Each returned subscription forwards one stream to the controller, and disposing it
            // stops that forwarding. The last three pass this device to the controller along with
            // the value.
            return new List<IDisposable>
            {
                PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate),
                CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate),
                SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate),
                PedalForceAngle.Subscribe(pd=>deviceController.SendDevicePedalForceAngleUpdate(this, pd)),
                PedalPowerRightBalance.Subscribe(value=>deviceController.SendDevicePedalPowerRightBalanceUpdate(this, value)),
                RiderPosition.Subscribe(rp=>deviceController.SendDeviceRiderPositionUpdate(this, rp))
            };
        }
        public virtual string SourceString => "Power Meter (ANT+)";

        #endregion

        #region IZeroCalibratable implementation
        readonly ISubject<bool> _isCalibratingChanged = new Subject<bool>();
        bool _isCalibrating;
        /// <summary>
        /// Stays ProductBehaviors.Default until the first manufacturer page arrives in the
        /// constructor's subscription.
        /// </summary>
        IProductBehavior _productSpecific = ProductBehaviors.Default;
        ManufacturerDataPageContent _manufacturerData;

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                // Emits only on an actual change, so calling Calibrate twice yields a single true.
                if (_isCalibrating != value)
                    _isCalibratingChanged.OnNext(_isCalibrating = value);
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChanged;

        readonly ISubject<IZeroCalibrationResult> _zeroCalibrationCompleted = new Subject<IZeroCalibrationResult>();
        readonly ISubject<IZeroCalibrationResult> _zeroCalibrationFailure = new Subject<IZeroCalibrationResult>();

        /// <summary>
        /// CalibrationCompleted and ZeroCalibrationCompleted expose the same subject, as do the two
        /// failure streams, so a subscriber to both receives each result twice.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => _zeroCalibrationCompleted;

        public IObservable<ICalibrationResult> CalibrationFailure => _zeroCalibrationFailure;

        public IObservable<IZeroCalibrationResult> ZeroCalibrationCompleted => _zeroCalibrationCompleted;

        public IObservable<IZeroCalibrationResult> ZeroCalibrationFailure => _zeroCalibrationFailure;

        public void Calibrate()
        {
            // Only raises the flag; the outcome arrives later through DoCalibrationSuccess or
            // DoCalibrationFailure.
            IsCalibrating = true;
        }

        public void CancelCalibration()
        {
            // Cancelling is reported as a failure carrying a null result.
            DoCalibrationFailure(null);
        }

        public DateTime LastCalibration { get; }

        /// <summary>
        /// True before any manufacturer page has arrived; afterwards the selected product behavior
        /// decides from the stored page.
        /// </summary>
        public bool? IsCalibrationSupported => _manufacturerData == null || _productSpecific.IsCalibrationSupported(_manufacturerData);
        public IObservable<bool> IsCalibrationReady { get; }
        public int? Offset { get; set; }
        public AutoZeroStatus AutoZeroStatus { get; }

        public bool CalibrationUnavaliable { get; set; }

        #endregion

        public bool OutputCadenceOnly { get; set; }

        public void DoCalibrationSuccess(IZeroCalibrationResult result)
        {
            // The flag is cleared before the result is published, here and in
            // DoCalibrationFailure, so handlers of the result already see IsCalibrating as false.
            IsCalibrating = false;

            _zeroCalibrationCompleted.OnNext(result);
        }

        public void DoCalibrationFailure(IZeroCalibrationResult result)
        {
            IsCalibrating = false;

            _zeroCalibrationFailure.OnNext(result);
        }

        #region ICadenceDevice implementation

        readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdated = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        public void UpdateCadence(int? value)
        {
            // Cadence values arriving while the device is not Connected are dropped.
            if (State == DeviceState.Connected)
                _cadenceUpdated.OnNext(DeviceController.GenerateCadenceUpdate(this, value));
        }

        /// <summary>
        /// SPEED metadata recorded in ride files is filled in with cadence metadata if no separate
        /// speed data stream was recorded.  It is possible to get cadence updates when a power
        /// device is also recording speed.  In those rare instances we should stop recording cadence updates
        /// as speed metadata since the device is able to record speed now.
        /// </summary>
        public bool HasSpeed { get; private set; }

        public void UpdateSpeed(double? speedInKmh)
        {
            // The first non-null speed sets HasSpeed once and asks discovery tracking to hide
            // lower-precedence devices; null speeds and later values skip this, and it runs
            // whatever the State.
            if (speedInKmh.HasValue && HasSpeed == false)
            {
                HasSpeed = true;
                _deviceDiscoveryTracking.HideLowerPrecedenceDevices(this);
            }

            // The value goes to GenerateSpeedUpdate as given with no unit conversion, unlike
            // SpeedDevice and SpeedCadenceDevice, which convert from metres per second.
            if (State == DeviceState.Connected)
                _speedUpdated.OnNext(DeviceController.GenerateSpeedUpdate(this, speedInKmh));
        }

        public void UpdatePedalForceAngle(PedalForceAngleSummary value)
        {
            // This push and the two below happen in any State, unlike cadence and speed.
            PedalForceAngleSubject.OnNext(value);
        }

        public void UpdateRiderPosition(RiderPosition? value)
        {
            RiderPositionSubject.OnNext(value);
        }

        public void UpdateRightPowerBalance(double? value)
        {
            PedalPowerRightBalanceSubject.OnNext(value);
        }

        /// <summary>
        /// Called on the main thread
        /// </summary>
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdated;

        #endregion

        #region ISpeedDevice implementation

        readonly ISubject<double> _wheelCircumferenceChanged = new Subject<double>();
        double _wheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;

        public IObservable<double> WheelCircumferenceChanged => _wheelCircumferenceChanged;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            set
            {
                // Emits on every set, even when the value is unchanged, unlike IsCalibrating.
                _wheelCircumference = value;
                _wheelCircumferenceChanged.OnNext(value);
            }
        }

        readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdated = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        /// <summary>
        /// Called on the main thread
        /// </summary>
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdated;

        #endregion
    }
}
