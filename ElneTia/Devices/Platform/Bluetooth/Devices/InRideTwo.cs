/*
 * Wraps a Bluetooth trainer as a device that turns characteristic notifications into power,
 * cadence and speed updates and runs spindown calibration. The constructor builds three
 * characteristics, copies each reported system id into the measurement and control-point
 * characteristics, and relays the measurement streams into private subjects. SubscribeToSubjects
 * later connects those subjects to a DeviceController. Calibrate or RequestSpindown sets
 * IsCalibrating, tells the control point to start, and reports progress until a success or failure
 * result arrives from the measurement stream. A small factory builds the device from advertising
 * data.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Interfaces.Attributes;
using Kinetic;
using Newtonsoft.Json;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class InRideTwo : AbstractBluetoothDevice, IKineticDevice
    {
        static InRideTwo()
        {
            // A static constructor runs once per process, before the first instance is created or
            // a static member is used, so the SDK is launched before any characteristic is built.
            KineticSDK.launch("YOUR_KINETIC_SDK_KEY");
        }

        public InRideTwo(string id, string name, string advertisingName, DeviceService deviceService,
            IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler) :
            base(id, deviceService, hardwareConnector, name, advertisingName, SensorType.KineticDevice,
                DeviceCategory.Trainer, deviceScheduler)
        {
            var systemId = new SystemId();
            var inRidePowerMeasurement = new InRidePowerMeasurement();
            _inRideControlPoint = new InRideControlPoint();

            // Every id that the SystemId characteristic reports overwrites the id stored in both
            // the measurement and the control-point characteristic, so both always hold the latest
            // one.
            systemId.SystemIdReceived.Subscribe(sysId => inRidePowerMeasurement.SystemId = sysId);
            systemId.SystemIdReceived.Subscribe(sysId => _inRideControlPoint.SystemId = sysId);

            // Scheduler.Immediate keeps each relay on the thread that raised the notification.
            // Each raw value is wrapped by DeviceController with this device as its source.
            inRidePowerMeasurement.SpeedUpdated.ObserveOn(Scheduler.Immediate)
                .Subscribe(speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            inRidePowerMeasurement.CadenceUpdated.ObserveOn(Scheduler.Immediate)
                .Subscribe(cadence =>
                    _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
            inRidePowerMeasurement.PowerUpdated.ObserveOn(Scheduler.Immediate)
                .Subscribe(power => _powerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));
            // Only the Success status counts as success. Every other spindown status goes to the
            // failure stream.
            inRidePowerMeasurement.SpindownResultResult.ObserveOn(Scheduler.Immediate).Subscribe(result =>
            {
                if (result.Status == KineticSpindownStatus.Success)
                    DoCalibrationResult(result);
                else
                    DoCalibrationError(result);
            });
            // Readiness from the measurement characteristic feeds the subject that RequestSpindown
            // waits on for its InProgress update.
            inRidePowerMeasurement.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);

            Characteristics = new List<ICharacteristic>
            {
                systemId,
                inRidePowerMeasurement,
                _inRideControlPoint
            };
        }

        /// <summary>
        /// If the connection drops mid-calibration, the calibration ends as a failure with a null
        /// result. IsCalibrating then returns to false, and a running RequestSpindown observable
        /// gets its Completed update through the failure stream.
        /// </summary>
        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            if (IsCalibrating)
                DoCalibrationError(null);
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
            // A success result that arrives when no calibration was requested is ignored, so
            // LastCalibration and SpindownTime stay unchanged.
            if (!IsCalibrating)
                return;

            // Readiness is reset before IsCalibrating changes, so listeners see not-ready first.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            SpindownTime = result.Time;
            _spindownCompletedSubject.OnNext(result);
        }

        private void DoCalibrationError(IKineticSpindownResult result)
        {
            // Unlike the success path, this runs without checking IsCalibrating, so the failure
            // streams also emit when CancelCalibration is called while idle.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;
            _spindownFailureSubject.OnNext(result);
        }

        /// <summary>
        /// Calibrate a device.
        /// </summary>
        public void Calibrate()
        {
            // This guard stops a second spindown from starting while one runs. RequestSpindown
            // itself has no such check.
            if (IsCalibrating)
                return;
            RequestSpindown();
        }

        /// <summary>
        /// Cancel a calibration that is in progress.
        /// </summary>
        public void CancelCalibration()
        {
            DoCalibrationError(result: null);
        }

        /// <summary>
        /// Provides the ability for another component to trigger calibration.
        /// </summary>
        /// <value>The calibration requested.</value>
        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        /// <summary>
        /// Requests the spindown.
        /// </summary>
        /// <returns>The spindown.</returns>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            // The flag is set before the observable is built, so IsCalibratingChanged fires before
            // the control point is told to start.
            IsCalibrating = true;
            // The Create body runs once, when Connect is called below, not once per subscriber.
            IConnectableObservable<ISpindownUpdate> spindownObservable = Observable.Create<ISpindownUpdate>(observer =>
            {
                _inRideControlPoint.StartCalibration();
                observer.OnNext(new SpindownUpdate()
                {
                    Status = SpindownUpdateStatus.Requested
                });
                // Only the first true readiness after the start produces one InProgress update.
                // The readiness subject does not replay, so a true value emitted before this
                // subscription is missed.
                IDisposable calibrationReady = IsCalibrationReady.Where(ready => ready).FirstAsync().Subscribe(_ =>
                {
                    observer.OnNext(new SpindownUpdate()
                    {
                        Status = SpindownUpdateStatus.InProgress
                    });
                });

                // Amb follows whichever of the success and failure streams emits first and ignores
                // the other. FirstAsync takes a single result, which becomes the Completed update
                // before the observer completes.
                IDisposable completed = Observable.Amb(KineticSpindownCompleted, KineticSpindownFailure).FirstAsync()
                    .Subscribe(result =>
                    {
                        observer.OnNext(new KineticSpindownUpdate()
                        {
                            KineticResult = result,
                            Result = SpindownResultFactory.Create(result),
                            Status = SpindownUpdateStatus.Completed
                        });
                        observer.OnCompleted();
                    });

                // Disposal tears down both inner subscriptions, so no more updates reach the
                // observer.
                return Disposable.Create(() =>
                {
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            // Connecting right away starts the spindown with no subscriber needed. Replay(1) gives
            // a late subscriber the latest update, for example InProgress, then the later ones;
            // after completion it gets the Completed update and the completion.
            spindownObservable.Connect();
            // The same replaying observable goes to SpindownRequested listeners, so components
            // that did not start the calibration can follow its progress.
            _spindownRequested.OnNext(spindownObservable);
            return spindownObservable;
        }

        public void CancelSpindown()
        {
        }

        public float CalibrateReadySpeed => 33.8f;

        /// <summary>
        /// Observable.Return emits the constant once and completes, so subscribers never see a
        /// later change.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

        bool _hasProFlywheel;

        public bool HasProFlywheel
        {
            get => _hasProFlywheel;

            set
            {
                if (_hasProFlywheel != value)
                {
                    // The assignment inside OnNext stores the new value and emits it in one step.
                    // The value is only emitted when it differs, so repeated sets are silent.
                    _hasProFlywheelChangedSubject.OnNext(_hasProFlywheel = value);
                }
            }
        }
        public IObservable<bool> HasProFlywheelChanged => _hasProFlywheelChangedSubject;

        bool _isCalibrating;
        public bool IsCalibrating
        {
            get => _isCalibrating;

            private set
            {
                if (_isCalibrating != value)
                {
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
                }
            }
        }
        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        /// <summary>
        /// The success subject has three views. This one maps each result through
        /// SpindownResultFactory on every emission, while CalibrationCompleted and
        /// KineticSpindownCompleted expose it unchanged.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted => _spindownCompletedSubject.Select(SpindownResultFactory.Create);

        public IObservable<ICalibrationResult> CalibrationCompleted => _spindownCompletedSubject;

        public IObservable<IKineticSpindownResult> KineticSpindownCompleted => _spindownCompletedSubject;

        public IObservable<ICalibrationResult> CalibrationFailure => _spindownFailureSubject;

        /// <summary>
        /// The failure streams mirror the success ones. Results here may be null when a cancel or a
        /// disconnect ended the calibration.
        /// </summary>
        public IObservable<ISpindownResult> SpindownFailure => _spindownFailureSubject.Select(SpindownResultFactory.Create);

        public IObservable<IKineticSpindownResult> KineticSpindownFailure => _spindownFailureSubject;

        public DateTime LastCalibration { get; private set; }

        public bool? IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject =
            new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject =
            new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject =
            new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested =
            new Subject<IObservable<ISpindownUpdate>>();

        private readonly ISubject<bool> _hasProFlywheelChangedSubject = new Subject<bool>();
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<IKineticSpindownResult> _spindownCompletedSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<IKineticSpindownResult> _spindownFailureSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();
        private readonly InRideControlPoint _inRideControlPoint;

        /// <summary>
        /// SpindownTime holds 2 until the first accepted successful spindown replaces it with the
        /// result's Time. The change stream only fires on differing values.
        /// </summary>
        private float? _spindownTime = 2f;
        public float? SpindownTime
        {
            get => _spindownTime;
            private set
            {
                if (_spindownTime != value)
                    _spindownTimeChangedSubject.OnNext(_spindownTime = value);
            }
        }

        private readonly ISubject<float?> _spindownTimeChangedSubject = new Subject<float?>();
        public IObservable<float?> SpindownTimeChanged => _spindownTimeChangedSubject;

        /// <summary>
        /// This is an iterator, so each subscription is made only when the caller enumerates it.
        /// The three streams are passed straight to the controller's matching send methods.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        int? _internalOffset;
        public int? Offset
        {
            get => _internalOffset;
            set => _internalOffset = value;
        }
    }

    public class KineticSpindownUpdate : SpindownUpdate, IKineticSpindownUpdate
    {
        public IKineticSpindownResult KineticResult { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class InRideTwoFactory : InRideTwoDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public InRideTwoFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService,
            IBluetoothAdapter hardwareAdapter)
        {
            // The display name falls back to a fixed string when the advertised name is null. The
            // advertisingName argument gets the raw value, which may be null.
            return new InRideTwo(id, advertisingData.Name ?? "Kinetic inRide", advertisingData.Name, deviceService,
                hardwareAdapter, _deviceScheduler);
        }
    }
}
