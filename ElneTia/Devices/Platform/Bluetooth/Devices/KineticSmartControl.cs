/*
 * Models a Kinetic smart trainer over Bluetooth: it builds four characteristics, wires their
 * decoded data into power, cadence and speed update streams, and sends trainer load and mode
 * commands through the control point. A SystemId characteristic fans its received id out to the
 * other three characteristics. Calibration is a spindown: RequestSpindown sets IsCalibrating,
 * sends the start command and returns a replaying stream. That stream reports Requested, then
 * InProgress when the trainer signals readiness, then Completed once a success or failure result
 * arrives. DoCalibrationResult and DoCalibrationError are the only places that end a calibration,
 * clear readiness and publish the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Newtonsoft.Json;
using ReactiveUI;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluetooth.Devices;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class KineticSmartControl : 
        AbstractBluetoothDevice,
        IKineticDevice, ITrainerDevice
    {
        /// <summary>
        /// Kept as a field because trainer-mode setters and calibration send commands through it
        /// after construction; the other characteristics are only reached through subscriptions.
        /// </summary>
        private readonly KineticSmartControlControlPoint _smartControlControlPoint;
        private bool _isCalibrating;
        /// <summary>
        /// Starts at 15 until a successful spindown reports a measured time.
        /// </summary>
        private float? _spindownTime = 15;

        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        /// <summary>
        /// Emits each spindown stream created by RequestSpindown, so observers can follow a
        /// spindown they did not start.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested =
            new Subject<IObservable<ISpindownUpdate>>();
                    
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<IKineticSpindownResult> _spindownCompletedSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<IKineticSpindownResult> _spindownFailureSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<bool > _isCalibrationReady = new Subject<bool>();
        private readonly ISubject<float?> _spindownTimeChangedSubject = new Subject<float?>();
        
        private readonly ISubject<bool> _hasProFlywheelChangedSubject = new Subject<bool>();
        
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

        /// <summary>
        /// A static constructor runs once per process, before the first instance is created, so the
        /// SDK is launched before any characteristic is built.
        /// </summary>
        static KineticSmartControl()
        {
            Kinetic.KineticSDK.launch("KINETIC_SDK_LICENSE_KEY_PLACEHOLDER");
        }
        
        public KineticSmartControl(
            string id,
            string name,
            string advertisingName,
            DeviceService deviceService, 
            IBluetoothAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler) :
            base(id, deviceService, hardwareConnector, name, advertisingName, SensorType.Trainer,
                DeviceCategory.Trainer, deviceScheduler)
        {
            // These subscriptions are made before the characteristics are exposed, so a system id
            // received later reaches all three dependent characteristics.
            var systemId = new SystemId();
            var smartControlPowerMeasurement = new KineticSmartControlPowerCharacteristic();
            var smartControlConfigCharacteristic = new KineticSmartControlConfigCharacteristic();
            _smartControlControlPoint = new KineticSmartControlControlPoint();

            systemId.SystemIdReceived.Subscribe(sysId => { smartControlPowerMeasurement.SystemId = sysId; });
            systemId.SystemIdReceived.Subscribe(sysId => { smartControlConfigCharacteristic.SystemId = sysId; });
            systemId.SystemIdReceived.Subscribe(sysId => { _smartControlControlPoint.SystemId = sysId; });

            // Scheduler.Immediate keeps each update on the thread that decoded the measurement.
            smartControlPowerMeasurement.SpeedUpdated.ObserveOn(Scheduler.Immediate).Subscribe(speed =>
            {
                _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed));
            });
            
            smartControlPowerMeasurement.CadenceUpdated.ObserveOn(Scheduler.Immediate).Subscribe(cadence =>
            {
                _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
            });
            
            smartControlPowerMeasurement.PowerUpdated.ObserveOn(Scheduler.Immediate).Subscribe(power =>
            {
                _powerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power));
            });
            
            // Success results take the completion path; any other status is published as a
            // failure.
            smartControlConfigCharacteristic.SpindownResultResult.ObserveOn(Scheduler.Immediate).Subscribe(result =>
            {
                if (result.Status == KineticSpindownStatus.Success)
                {
                    DoCalibrationResult(result);
                }
                else
                {
                    DoCalibrationError(result);
                }
            });

            smartControlConfigCharacteristic.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);
            
            // Hands the characteristics to the base device, which takes over their Bluetooth
            // handling.
            Characteristics = new List<ICharacteristic>
            {
                systemId,
                smartControlPowerMeasurement,
                smartControlConfigCharacteristic,
                _smartControlControlPoint
            };
        }

        /// <summary>
        /// Leaving the connected state mid-calibration ends the calibration as a failure with a
        /// null result, so spindown streams waiting on an outcome still complete.
        /// </summary>
        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            if (IsCalibrating)
            {
                DoCalibrationError(null);
            }
        }

        public string SourceString => Name;
        public double WheelCircumference { get; set; }


        public DateTime LastCalibration { get; private set; }
        public bool? IsCalibrationSupported => true;
        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }
        /// <summary>
        /// A new array is built on each read.
        /// </summary>
        public TrainerMode[] SupportedModes => new[] {TrainerMode.Erg, TrainerMode.Resistance};
        public ITrainerMode CurrentTrainerMode { get; private set; }
        public ITrainerMode DefaultTestMode => new ResistanceMode(0.5f);
        public int TrainerTimeOffset { get; } = 1;
        public ushort DefaultErgPower { get; } = 60;
        /// <summary>
        /// Emits only when the value actually changes. For example, a first successful spindown
        /// reporting 15 emits nothing, because 15 is the starting value.
        /// </summary>
        public float? SpindownTime { 
            get => _spindownTime; 
            private set
            {
                if (_spindownTime != value)
                {
                    _spindownTimeChangedSubject.OnNext(_spindownTime = value);
                }
            }
        }
        public int? Offset { get; set; }
        /// <summary>
        /// Always reads false and ignores assignments, so HasProFlywheelChanged has nothing to
        /// report.
        /// </summary>
        public bool HasProFlywheel
        {
            get => false;
            set { }
        }
        /// <summary>
        /// The setter assigns the field and then publishes the new value, only on an actual change,
        /// so repeated sets to the same state are silent.
        /// </summary>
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
        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdatedSubject;
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;
        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

        public float CalibrateReadySpeed => 33.8f;
        /// <summary>
        /// Emits the fixed ready speed once and then completes.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);
        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        /// <summary>
        /// The Completed and Failure streams here and below share two subjects. The ISpindownResult
        /// variants convert each result through SpindownResultFactory, while the calibration and
        /// Kinetic variants pass the raw result through.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted => 
            _spindownCompletedSubject.Select(SpindownResultFactory.Create);
        public IObservable<ICalibrationResult> CalibrationCompleted => _spindownCompletedSubject;
        public IObservable<IKineticSpindownResult> KineticSpindownCompleted => _spindownCompletedSubject;
        public IObservable<ICalibrationResult> CalibrationFailure => _spindownFailureSubject;
        public IObservable<ISpindownResult> SpindownFailure => _spindownFailureSubject.Select(SpindownResultFactory.Create);
        public IObservable<IKineticSpindownResult> KineticSpindownFailure => _spindownFailureSubject;
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;
        public IObservable<float?> SpindownTimeChanged => _spindownTimeChangedSubject;
        public IObservable<bool> HasProFlywheelChanged => _hasProFlywheelChangedSubject;
        
        public void SetWheelCircumference(double value)
        {
            WheelCircumference = value;
        }
        
        /// <summary>
        /// Guarded so a second request during a running spindown is ignored; RequestSpindown itself
        /// does not check IsCalibrating.
        /// </summary>
        public void Calibrate()
        {
            if (!IsCalibrating)
            {
                RequestSpindown();
            }
        }
        
        /// <summary>
        /// Runs whether or not a calibration is active, so it always publishes a failure with a
        /// null result.
        /// </summary>
        public void CancelCalibration()
        {
            DoCalibrationError(null);
        }
        
        /// <summary>
        /// Replay(1) followed by Connect makes the stream hot at once. The Create body runs
        /// immediately, so StartCalibration is sent even with no subscriber, and a late subscriber
        /// receives the most recent status.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;
            var spindown = Observable.Create<ISpindownUpdate>(observer =>
            {
                _smartControlControlPoint.StartCalibration();
                observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.Requested});
                
                // Only the first true readiness signal moves the status to InProgress.
                var calibrationReady = IsCalibrationReady
                    .Where(ready => ready)
                    .FirstAsync().Subscribe(_ =>
                    {
                        observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.InProgress});
                    });
                
                // Amb takes whichever of the completion and failure streams emits first;
                // FirstAsync then ends the spindown after that single result.
                var completed = KineticSpindownCompleted
                    .Amb(KineticSpindownFailure)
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

                // Disposing releases both inner subscriptions. Connect's connection is never
                // disposed here, so they stay active until a result arrives.
                return Disposable.Create(() =>
                {
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            spindown.Connect();
            _spindownRequested.OnNext(spindown);
            return spindown;
        }
        
        public void CancelSpindown()
        {
        }
        
        /// <summary>
        /// A null mode is ignored. The mode's own SetMode is applied before the mode is recorded
        /// and TrainerModeChanged is emitted.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            if (trainerMode == null)
            {
                return;
            }
            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }
        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;
        
        /// <summary>
        /// The power is narrowed to ushort for the control point. This setter and the two below
        /// record CurrentTrainerMode but do not emit TrainerModeChanged.
        /// </summary>
        public void SetErgMode(IErgMode ergMode)
        {
            _smartControlControlPoint.SetLoad((ushort)ergMode.Power);
            CurrentTrainerMode = ergMode;
        }
        public void SetStandardMode(IStandardMode standardMode)
        {
            _smartControlControlPoint.SetStandardMode(standardMode.Level);
            CurrentTrainerMode = standardMode;
        }
        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            _smartControlControlPoint.SetResistanceMode(resistanceMode.Scale);
            CurrentTrainerMode = resistanceMode;
        }
        
        /// <summary>
        /// An iterator: each subscription is made only as the base class enumerates it, and each
        /// yielded disposable tears that subscription down.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Runs on the task pool and reads the controller's current TrainerMode when handled,
            // rather than the value carried by the event.
            yield return deviceController.TrainerModeChanged
                .ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
                .Subscribe(_ =>
                {
                    SetTrainerMode(deviceController.TrainerMode);
                });

            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        /// <summary>
        /// A success arriving when no calibration is active, for example after a cancel, is
        /// dropped.
        /// </summary>
        private void DoCalibrationResult(IKineticSpindownResult result)
        {
            if (!IsCalibrating)
            {
                return;
            }

            // Readiness is cleared before IsCalibrating flips, so observers of the calibrating
            // flag see readiness already false.
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;

            // LastCalibration and SpindownTime are updated before completion is published, so
            // completion handlers read the new values.
            LastCalibration = DateTime.UtcNow;
            SpindownTime = result.Time;
            _spindownCompletedSubject.OnNext(result);
        }

        /// <summary>
        /// Unlike the success path, this does not check IsCalibrating, so every call publishes a
        /// failure, possibly with a null result.
        /// </summary>
        private void DoCalibrationError(IKineticSpindownResult result)
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;

            _spindownFailureSubject.OnNext(result);
        }
    }
}
