/*
 * Wraps a Bluetooth cycling power sensor. The constructor builds a measurement characteristic and
 * a control-point characteristic, republishes the measurement's speed, cadence and power streams
 * as device updates, and routes zero-calibration results to completion or failure subjects.
 * Calibrate sets IsCalibrating, asks the control point to start a zero-offset calibration and
 * signals ready. The control point's result, a cancel, or leaving the connected state then ends
 * the run through DoCalibrationComplete or DoCalibrationFailure. Both of those clear IsCalibrating
 * and signal not-ready. SubscribeToSubjects forwards the republished streams to a
 * DeviceController.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class CyclingPower : AbstractCyclingPower, IZeroCalibratable, IOptionalCadenceOnlyDevice
    {
        public CyclingPower(string deviceId, string name, DeviceService deviceService,
            IBluegigaAdapter hardwareConnector, SensorType sensorType, DeviceCategory deviceCategory,
            IDeviceScheduler deviceScheduler, bool doublePower = false)
            : base(deviceId, name, deviceService, hardwareConnector, sensorType, deviceCategory, deviceScheduler)
        {
            DoublePower = doublePower;

            // One exact, case-sensitive name match turns off calibration support and is passed to
            // the measurement characteristic as a flag.
            var isMisuro = name == "Misuro B+";
            IsCalibrationSupported = !isMisuro;
            // WheelCircumference is read once here, so the measurement starts with whatever value
            // the base class holds at construction.
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference, isMisuro);

            CyclingPowerMeasurement.SpeedUpdated
                .Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.CadenceUpdated
                .Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
            // DoublePower is read on each reading rather than captured, so a reading of 120 is
            // published as 240 while it is true.
            CyclingPowerMeasurement.PowerUpdated
                .Subscribe(power => PowerUpdatedSubject.OnNext(
                    DeviceController.GeneratePowerUpdate(this, DoublePower ? 2 * power : power)));

            _cyclingPowerControlPoint = new CyclingPowerControlPoint();
            // Any status other than Success is routed to the failure path.
            _cyclingPowerControlPoint.ZeroCalibrationResult.Subscribe(result =>
            {
                if (result.Status == CalibrationStatus.Success)
                {
                    DoCalibrationComplete(result);
                }
                else
                {
                    DoCalibrationFailure(result);
                }
            });

            // Set from the same name test as IsCalibrationSupported, but read through the Name
            // property rather than the constructor parameter.
            CalibrationUnavaliable = Name == "Misuro B+";

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _cyclingPowerControlPoint
            };
        }

        protected bool DoublePower { get; set; }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();

            // A calibration in progress when the connection drops is reported as a failure with a
            // null result, so ZeroCalibrationFailure subscribers must accept null.
            if (IsCalibrating)
            {
                DoCalibrationFailure(null);
            }
        }

        internal void DoCalibrationComplete(IZeroCalibrationResult result)
        {
            IsCalibrating = false;
            // LastCalibration is in UTC and is set only on success.
            LastCalibration = DateTime.UtcNow;
            Offset = result.Offset;
            _calibrationCompletedSubject.OnNext(result);
            // Ready is signalled false on both completion and failure, pairing with the true sent
            // by Calibrate.
            _isCalibrationReady.OnNext(false);
        }

        internal void DoCalibrationFailure(IZeroCalibrationResult result)
        {
            IsCalibrating = false;
            _calibrationFailureSubject.OnNext(result);
            _isCalibrationReady.OnNext(false);
        }

        //IZeroCalibratable
        public void Calibrate()
        {
            // A second call while a run is active is ignored, so only one zero-offset request is
            // outstanding at a time.
            if (IsCalibrating)
            {
                return;
            }

            IsCalibrating = true;
            _cyclingPowerControlPoint.InitZeroOffsetCalibration();
            _isCalibrationReady.OnNext(true);
        }

        public void CancelCalibration()
        {
            // Reports a null-result failure and signals not-ready even when no calibration is
            // running.
            DoCalibrationFailure(null);
        }

        private bool _isCalibrating;
        private readonly CyclingPowerControlPoint _cyclingPowerControlPoint;
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<IZeroCalibrationResult> _calibrationCompletedSubject = new Subject<IZeroCalibrationResult>();
        private readonly ISubject<IZeroCalibrationResult> _calibrationFailureSubject = new Subject<IZeroCalibrationResult>();
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();

        public float CalibrateReadySpeed { get { return 38.62f; } }
        /// <summary>
        /// Publishes on IsCalibratingChanged only when the value actually changes, so repeated sets
        /// of the same value stay silent.
        /// </summary>
        public bool IsCalibrating
        {
            get { return _isCalibrating; }
            set
            {
                if (_isCalibrating != value)
                {
                    _isCalibrating = value;
                    _isCalibratingChangedSubject.OnNext(_isCalibrating);
                }
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        /// <summary>
        /// The completed and failure subjects are each exposed twice, under a general and a
        /// zero-calibration result type, so both views see the same notifications.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;
        public IObservable<IZeroCalibrationResult> ZeroCalibrationCompleted => _calibrationCompletedSubject;
        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject;
        public IObservable<IZeroCalibrationResult> ZeroCalibrationFailure => _calibrationFailureSubject;
        public bool CalibrationUnavaliable { get; set; }
        public DateTime LastCalibration { get; private set; }
        public bool? IsCalibrationSupported { get; }
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;
        public int? Offset { get; set; }
        public AutoZeroStatus AutoZeroStatus { get; }

        /// <summary>
        /// Because this is an iterator, each subscription is made only when the caller enumerates
        /// the result, and each returned handle must be disposed to detach.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        public bool OutputCadenceOnly { get; set; }
    }
}
