/*
 * Models an inRide trainer that reports power, cadence and speed through an
 * InRideCyclingPowerMeasurement and runs spindown calibration through a
 * CyclingPowerInrideControlPoint. The constructor relays measurement values into the base speed,
 * cadence and power subjects. It also routes each control-point spindown result to
 * DoCalibrationResult or DoCalibrationError by its status. Calibration state lives in
 * IsCalibrating, LastCalibration and SpindownTime, and each setter raises its change subject only
 * when the value actually changes. RequestSpindown sets IsCalibrating and returns a replayed
 * stream that reports in-progress, then a single completion on the first success or failure.
 */
using ElneTia.Devices.Client;
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class InRide : AbstractCyclingPower, IKineticDevice
    {
        private bool _hasProFlywheel;
        private bool _isCalibrating;

        private readonly CyclingPowerInrideControlPoint _cyclingPowerInrideControlPoint;
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();

        private readonly ISubject<bool> _hasProFlywheelChangedSubject = new Subject<bool>();
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<IKineticSpindownResult> _kineticSpindownCompletedSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<IKineticSpindownResult> _kineticSpindownFailureSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();
        /// <summary>
        /// Starting spindown time of 2 before any calibration. Each successful result's time
        /// replaces it.
        /// </summary>
        private float? _spindownTime = 2;
        private readonly ISubject<float?> _spindownTimeChangedSubject = new Subject<float?>();

        public InRide(string id, string name, string advertisingName, IDeviceService deviceService, IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
            : base(id, name, advertisingName, deviceService, hardwareConnector, SensorType.Kinetic, DeviceCategory.Trainer, deviceScheduler)
        {
            CyclingPowerMeasurement = new InRideCyclingPowerMeasurement(WheelCircumference);
            // Each measurement stream is re-wrapped with this device as its source and pushed into
            // the matching base subject, which SubscribeToSubjects forwards.
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));
            _cyclingPowerInrideControlPoint = new CyclingPowerInrideControlPoint();
            _cyclingPowerInrideControlPoint.SpindownResultResult.Subscribe(result =>
            {
                // Only Success counts as a finished calibration; every other status goes to the
                // failure path.
                if (result.Status == KineticSpindownStatus.Success)
                {
                    DoCalibrationResult(result);
                }
                else
                {
                    DoCalibrationError(result);
                }
            });

            Characteristics = new List<ICharacteristic>() { CyclingPowerMeasurement, _cyclingPowerInrideControlPoint };
            HasProFlywheelChanged.Subscribe(hasProFlywheel =>
            {
                SetKurtConfig(hasProFlywheel, true);
            });
            // HasProFlywheelChanged fires only on later changes, so the starting flag (false by
            // default) is pushed to the control point here once. Spindown is always enabled in the
            // config.
            SetKurtConfig(HasProFlywheel, true);
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // A calibration still running when the device leaves the connected state is reported
            // to failure subscribers with a null result.
            if (IsCalibrating)
            {
                DoCalibrationError(null);
            }
        }

        private void SetKurtConfig(bool proFlywheel, bool enableSpindown)
        {
            _cyclingPowerInrideControlPoint.SetKurtConfig(proFlywheel, enableSpindown);
        }

        internal void DoCalibrationResult(IKineticSpindownResult result)
        {
            // Results arriving when no calibration was started are ignored, so a stray
            // control-point notification cannot change LastCalibration or SpindownTime.
            if (!IsCalibrating)
            {
                return;
            }
            // Readiness and IsCalibrating are cleared before the completed subject fires, so
            // subscribers reacting to completion already see the device as idle.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            SpindownTime = result.Time;
            _kineticSpindownCompletedSubject.OnNext(result);
        }

        /// <summary>
        /// Unlike DoCalibrationResult, there is no IsCalibrating check here, so CancelCalibration
        /// emits a failure even when idle. The result may be null.
        /// </summary>
        protected void DoCalibrationError(IKineticSpindownResult result)
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _kineticSpindownFailureSubject.OnNext(result);
        }

        public void Calibrate()
        {
            RequestSpindown();
        }

        public void CancelCalibration()
        {
            DoCalibrationError(null);
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;
            // Amb takes whichever of SpindownCompleted or SpindownFailure fires first, and
            // FirstAsync stops after that one result. The stream therefore emits InProgress, then
            // one update with status Completed even for a failure; the result object tells them
            // apart. Replay(1) with the immediate Connect starts it now, and late subscribers
            // still receive the latest update.
            IConnectableObservable<ISpindownUpdate> requestSpindown = Observable.Create<ISpindownUpdate>(
                observer =>
                {
                    observer.OnNext(new SpindownUpdate() { Status = SpindownUpdateStatus.InProgress });
                    // Readiness is raised only after IsCalibrating is already true, so
                    // DoCalibrationResult will accept the result that follows.
                    _isCalibrationReady.OnNext(true);
                    return SpindownCompleted.Amb(SpindownFailure).FirstAsync()
                        .Subscribe(result =>
                        {
                            observer.OnNext(new SpindownUpdate() { Result = result, Status = SpindownUpdateStatus.Completed });
                            observer.OnCompleted();
                        }).Dispose;
                }).Replay(1);
            requestSpindown.Connect();
            // Each request is also published on SpindownRequested, so other observers can follow
            // the same replayed stream.
            _spindownRequested.OnNext(requestSpindown);
            return requestSpindown;
        }

        public void CancelSpindown()
        {
        }

        public float CalibrateReadySpeed => 33.8f;

        /// <summary>
        /// Fixed value: this emits 33.8 once and then completes.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

        public bool HasProFlywheel
        {
            get => _hasProFlywheel;
            set
            {
                if (_hasProFlywheel != value)
                {
                    _hasProFlywheelChangedSubject.OnNext(_hasProFlywheel = value);
                }

            }
        }

        public IObservable<bool> HasProFlywheelChanged => _hasProFlywheelChangedSubject;

        public bool IsCalibrating
        {
            get => _isCalibrating;
            set
            {
                if (_isCalibrating != value)
                {
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
                }
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        public IObservable<IKineticSpindownResult> KineticSpindownCompleted => _kineticSpindownCompletedSubject;

        /// <summary>
        /// SpindownCompleted and SpindownFailure map raw kinetic results through
        /// SpindownResultFactory.Create. CalibrationCompleted and CalibrationFailure expose the
        /// same subjects unmapped.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted => _kineticSpindownCompletedSubject.Select(SpindownResultFactory.Create);

        public IObservable<ICalibrationResult> CalibrationCompleted => _kineticSpindownCompletedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _kineticSpindownFailureSubject;

        public IObservable<IKineticSpindownResult> KineticSpindownFailure => _kineticSpindownFailureSubject;

        public IObservable<ISpindownResult> SpindownFailure => _kineticSpindownFailureSubject.Select(SpindownResultFactory.Create);

        public DateTime LastCalibration { get; private set; }

        public bool? IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public float? SpindownTime
        {
            get => _spindownTime;
            set
            {
                if (_spindownTime != value)
                {
                    _spindownTimeChangedSubject.OnNext(_spindownTime = value);
                }

            }
        }

        public IObservable<float?> SpindownTimeChanged => _spindownTimeChangedSubject;

        /// <summary>
        /// Only power, cadence and speed are forwarded to the controller; calibration and flywheel
        /// events are not.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        public int? Offset { get; set; }
    }

    /// <summary>
    /// Updated falls back to local time (DateTime.Now) when no timestamp is given. Status defaults
    /// to Success and stays settable after construction.
    /// </summary>
    public class KineticSpindownResult : IKineticSpindownResult
    {
        public KineticSpindownResult(float time, KineticSpindownStatus status = KineticSpindownStatus.Success, DateTime? updated = null)
        {
            Time = time;
            Updated = updated ?? DateTime.Now;
            Status = status;
        }

        public float Time { get; }
        public KineticSpindownStatus Status { get; set; }
        public DateTime Updated { get; }
    }
}
