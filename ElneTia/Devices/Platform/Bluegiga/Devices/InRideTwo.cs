/*
 * Wraps a Kinetic inRide trainer reached through a Bluegiga adapter. The constructor builds three
 * characteristics (system id, power measurement, control point) and sends the system id into the
 * other two. Speed, cadence and power decoded by the measurement are republished through subjects
 * and then forwarded to a DeviceController. RequestSpindown sets IsCalibrating, sends the start
 * command and returns a replayed stream that reports Requested, then InProgress once the trainer
 * is ready, then Completed on the first success or failure result. Leaving the connected state, or
 * CancelCalibration, ends a running calibration through the failure path.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Kinetic;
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
    public class InRideTwo : AbstractBluegigaDevice, IKineticDevice
    {
        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
        /// <summary>
        /// Each observable returned by RequestSpindown is pushed here, so listeners can follow
        /// spindowns started by other callers.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();
        private readonly ISubject<bool> _hasProFlywheelChangedSubject = new Subject<bool>();
        private bool _hasProFlywheel;
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private bool _isCalibrating;
        private readonly ISubject<IKineticSpindownResult> _spindownCompletedSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<IKineticSpindownResult> _spindownFailureSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();
        /// <summary>
        /// Starts at 2 before any spindown; since the setter raises a change only on a different
        /// value, a first result of exactly 2 raises no SpindownTimeChanged event.
        /// </summary>
        private float? _spindownTime = 2;
        private readonly ISubject<float?> _spindownTimeChangedSubject = new Subject<float?>();

        private readonly InRideControlPoint _inRideControlPoint;

        static InRideTwo()
        {
            // A static constructor runs once per type, before the first instance is built, so the
            // SDK is launched before any characteristic decodes data.
            KineticSDK.launch("YOUR_KINETIC_API_KEY");
        }

        public InRideTwo(
            string id,
            string name,
            DeviceService deviceService,
            IBluegigaAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler)
            : base(id, deviceService, hardwareConnector, name, SensorType.FEC_BS, DeviceCategory.Trainer, deviceScheduler)
        {
            var systemId = new SystemId();
            var inRidePowerMeasurement = new InRidePowerMeasurement();
            _inRideControlPoint = new InRideControlPoint();

            // Every emitted system id is copied into both the measurement and the control point,
            // not just the first one.
            systemId.SystemIdReceived.Subscribe(sysId => inRidePowerMeasurement.SystemId = sysId);
            systemId.SystemIdReceived.Subscribe(sysId => _inRideControlPoint.SystemId = sysId);

            // Scheduler.Immediate runs each handler on the thread that emitted the value, so
            // updates are republished synchronously as they are decoded.
            inRidePowerMeasurement.SpeedUpdated.ObserveOn(Scheduler.Immediate)
                .Subscribe(speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            inRidePowerMeasurement.CadenceUpdated.ObserveOn(Scheduler.Immediate)
                .Subscribe(cadence => _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
            inRidePowerMeasurement.PowerUpdated.ObserveOn(Scheduler.Immediate)
                .Subscribe(power => _powerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));
            // Any status other than Success is routed to the failure path, so every result
            // ends the current calibration one way or the other.
            inRidePowerMeasurement.SpindownResultResult.ObserveOn(Scheduler.Immediate)
                .Subscribe(
                    result =>
                    {
                        if (result.Status == KineticSpindownStatus.Success)
                            DoCalibrationResult(result);
                        else
                            DoCalibrationError(result);
                    }
                );

            // Readiness values pass straight through; the calibration end paths also push false
            // into this same subject.
            inRidePowerMeasurement.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);

            Characteristics = new List<ICharacteristic> { systemId, inRidePowerMeasurement, _inRideControlPoint };
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // A disconnect during calibration reports a failure with a null result, which also
            // completes any pending RequestSpindown stream through its Amb on the failure stream.
            if (IsCalibrating)
            {
                DoCalibrationError(null);
            }
        }

        public string SourceString => Name;

        public double WheelCircumference { get; set; }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdatedSubject;

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;

        public void SetWheelCircumference(double value)
        {
            WheelCircumference = value;
        }

        private void DoCalibrationResult(IKineticSpindownResult result)
        {
            // A success result that arrives while no calibration is running is dropped; the error
            // path has no such check, so a failure or cancel always publishes.
            if (IsCalibrating == false)
                return;

            // Readiness and IsCalibrating are reset before the result is published, so completion
            // listeners already see IsCalibrating as false.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            SpindownTime = result.Time;
            _spindownCompletedSubject.OnNext(result);
        }

        private void DoCalibrationError(IKineticSpindownResult result)
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _spindownFailureSubject.OnNext(result);
        }

        /// <summary>
        /// Repeat calls during a calibration are ignored; RequestSpindown itself has no such check.
        /// </summary>
        public void Calibrate()
        {
            if (IsCalibrating == false)
                RequestSpindown();
        }

        public void CancelCalibration()
        {
            DoCalibrationError(null);
        }

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            // Set before the stream is built, so IsCalibratingChanged fires before the start
            // command goes out.
            IsCalibrating = true;

            // The body runs once, when Connect is called below; Replay(1) keeps only the latest
            // update, so a late subscriber sees for example just Completed, not Requested.
            var action = Observable.Create<ISpindownUpdate>(
                observer =>
                {
                    _inRideControlPoint.StartCalibration();
                    observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.Requested });

                    // Only the first true value yields InProgress; the false values pushed when a
                    // calibration ends are filtered out.
                    var calibrationReady = IsCalibrationReady
                        .Where(ready => ready)
                        .FirstAsync()
                        .Subscribe(_ =>
                        {
                            observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.InProgress});
                        });

                    // Amb follows whichever of success or failure emits first, and FirstAsync
                    // stops after that one result, so each request finishes exactly once.
                    var completed = KineticSpindownCompleted.Amb(KineticSpindownFailure)
                        .FirstAsync()
                        .Subscribe(result =>
                        {
                            observer.OnNext(new KineticSpindownUpdate
                            {
                                KineticResult = result,
                                Result = SpindownResultFactory.Create(result),
                                Status = SpindownUpdateStatus.Completed
                            });
                            observer.OnCompleted();
                        });

                    // Disposing stops both inner waits.
                    return Disposable.Create(() =>
                    {
                        calibrationReady.Dispose();
                        completed.Dispose();
                    });
                }).Replay(1); // exhibit behavior similar to a Task

            // Without Connect nothing would run until someone subscribed; connecting here starts
            // the calibration even if the caller never subscribes.
            action.Connect(); // make sure spindown logic gets run

            // Published before returning, so SpindownRequested listeners receive the same replayed
            // stream as the caller.
            _spindownRequested.OnNext(action);

            return action;
        }

        public void CancelSpindown()
        {
        }

        public float CalibrateReadySpeed => 33.8f;

        /// <summary>
        /// Emits 33.8 once and completes, matching CalibrateReadySpeed, which never changes.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(33.8f);

        public bool HasProFlywheel
        {
            get => _hasProFlywheel;
            set
            {
                // Raises a change only when the value differs; the assignment inside OnNext both
                // stores and emits the new value.
                if (_hasProFlywheel != value)
                    _hasProFlywheelChangedSubject.OnNext(_hasProFlywheel = value);
            }
        }

        public IObservable<bool> HasProFlywheelChanged => _hasProFlywheelChangedSubject;

        public bool IsCalibrating
        {
            get => _isCalibrating;
            private set
            {
                if (_isCalibrating != value)
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        /// <summary>
        /// Each result is mapped through SpindownResultFactory per subscriber; CalibrationCompleted
        /// and KineticSpindownCompleted expose the same subject unmapped.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted =>
            _spindownCompletedSubject.Select(SpindownResultFactory.Create);

        public IObservable<ICalibrationResult> CalibrationCompleted => _spindownCompletedSubject;

        public IObservable<IKineticSpindownResult> KineticSpindownCompleted => _spindownCompletedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _spindownFailureSubject;

        /// <summary>
        /// Failures from disconnects and cancels carry a null result, which is passed to the
        /// factory as is.
        /// </summary>
        public IObservable<ISpindownResult> SpindownFailure =>
            _spindownFailureSubject.Select(SpindownResultFactory.Create);

        public IObservable<IKineticSpindownResult> KineticSpindownFailure => _spindownFailureSubject;

        public DateTime LastCalibration { get; private set; }

        public bool? IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public float? SpindownTime
        {
            get => _spindownTime;
            private set
            {
                if (_spindownTime != value)
                    _spindownTimeChangedSubject.OnNext(_spindownTime = value);
            }
        }

        public IObservable<float?> SpindownTimeChanged => _spindownTimeChangedSubject;

        /// <summary>
        /// Being an iterator, each subscription is made only when the caller enumerates to it.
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
    /// Used for the Completed update so listeners can reach the raw Kinetic result alongside the
    /// generic Result.
    /// </summary>
    public class KineticSpindownUpdate : SpindownUpdate, IKineticSpindownUpdate
    {
        public IKineticSpindownResult KineticResult { get; set; }
    }
}
