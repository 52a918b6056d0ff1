/*
 * Adapts a Kinetic Smart Control trainer reached through the Bluegiga adapter into power, cadence,
 * speed, trainer-mode and spindown-calibration streams. The constructor builds four
 * characteristics and passes the system ID to the other three. It also re-publishes measurement
 * values through this class's subjects, tagged with this device. Trainer modes from the device
 * controller go through SetTrainerMode into the control point. RequestSpindown sets IsCalibrating
 * and starts a spindown; the config characteristic's result then reaches DoCalibrationResult or
 * DoCalibrationError, whose completed or failure subject ends the hot update sequence that
 * RequestSpindown returned.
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
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    /// <summary>
    /// Kinetic Smart Control trainer on the Bluegiga dongle, the twin of the Bluetooth one.
    /// </summary>
    public class KineticSmartControl :
        AbstractBluegigaDevice,
        IKineticDevice, ITrainerDevice
    {
        /// <summary>
        /// The control point is the only characteristic kept in a field, because mode changes and
        /// calibration starts write to it after construction.
        /// </summary>
        private readonly KineticSmartControlControlPoint _smartControlControlPoint;
        private bool _isCalibrating;
        /// <summary>
        /// Starts at 15, so SpindownTime has a value before any spindown has finished.
        /// </summary>
        private float? _spindownTime = 15;

        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        /// <summary>
        /// Emits each spindown sequence that RequestSpindown creates, so watchers can follow a
        /// calibration they did not start.
        /// </summary>
        private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested =
            new Subject<IObservable<ISpindownUpdate>>();
                    
        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        /// <summary>
        /// The completed and failure subjects carry the raw Kinetic result. SpindownCompleted and
        /// SpindownFailure map it through SpindownResultFactory.Create, while CalibrationCompleted
        /// and the Kinetic streams pass it through unchanged.
        /// </summary>
        private readonly ISubject<IKineticSpindownResult> _spindownCompletedSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<IKineticSpindownResult> _spindownFailureSubject = new Subject<IKineticSpindownResult>();
        private readonly ISubject<bool > _isCalibrationReady = new Subject<bool>();
        private readonly ISubject<float?> _spindownTimeChangedSubject = new Subject<float?>();
        
        private readonly ISubject<bool> _hasProFlywheelChangedSubject = new Subject<bool>();
        
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so the SDK launch call comes before every constructor below.
        /// </summary>
        static KineticSmartControl()
        {
            Kinetic.KineticSDK.launch("KINETIC_SDK_LICENSE_KEY_PLACEHOLDER");
        }
        
        public KineticSmartControl(
            string id,
            string name,
            DeviceService deviceService,
            IBluegigaAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler) :
            base(id, deviceService, hardwareConnector, name, SensorType.Trainer,
                DeviceCategory.Trainer, deviceScheduler)
        {
            var systemId = new SystemId();
            var smartControlPowerMeasurement = new KineticSmartControlPowerCharacteristic();
            var smartControlConfigCharacteristic = new KineticSmartControlConfigCharacteristic();
            _smartControlControlPoint = new KineticSmartControlControlPoint();

            // The three characteristics get the same system ID as soon as the SystemId
            // characteristic reports it; until then they hold whatever value they start with.
            systemId.SystemIdReceived.Subscribe(sysId => { smartControlPowerMeasurement.SystemId = sysId; });
            systemId.SystemIdReceived.Subscribe(sysId => { smartControlConfigCharacteristic.SystemId = sysId; });
            systemId.SystemIdReceived.Subscribe(sysId => { _smartControlControlPoint.SystemId = sysId; });

            // Scheduler.Immediate runs each handler synchronously on the thread that delivered the
            // value, so this device's subscribers get updates in the order the characteristic
            // produced them.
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
            
            // Success goes to DoCalibrationResult, which drops results when no calibration is
            // running. Any other status goes to DoCalibrationError, which always publishes a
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

            // Readiness from the device is forwarded into the shared subject that RequestSpindown
            // watches to emit its InProgress update.
            smartControlConfigCharacteristic.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);
            
            Characteristics = new List<ICharacteristic>
            {
                systemId,
                smartControlPowerMeasurement,
                smartControlConfigCharacteristic,
                _smartControlControlPoint
            };
        }

        /// <summary>
        /// Losing the connection during a spindown counts as a failure with a null result, so a
        /// pending spindown sequence gets its Completed update and ends.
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
        /// Builds a new array on each read and lists only Erg and Resistance, although
        /// SetStandardMode still writes to the control point when called.
        /// </summary>
        public TrainerMode[] SupportedModes => new[] {TrainerMode.Erg, TrainerMode.Resistance};
        public ITrainerMode CurrentTrainerMode { get; private set; }
        /// <summary>
        /// Creates a new resistance mode at scale 0.5 on each read.
        /// </summary>
        public ITrainerMode DefaultTestMode => new ResistanceMode(0.5f);
        public int TrainerTimeOffset { get; } = 1;
        public ushort DefaultErgPower { get; } = 60;
        /// <summary>
        /// The setter publishes only on change. Starting from 15, a spindown whose Time is 15
        /// publishes nothing, while a Time of 12.5 stores and publishes 12.5.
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
        /// Always reports false and discards assignments, so this property never feeds
        /// HasProFlywheelChanged.
        /// </summary>
        public bool HasProFlywheel
        {
            get => false;
            set { }
        }
        /// <summary>
        /// Publishes on IsCalibratingChanged only when the value flips; setting true twice in a row
        /// emits once.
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

        /// <summary>
        /// A fixed value; CalibrateReadySpeedChanged emits it once and then completes.
        /// </summary>
        public float CalibrateReadySpeed => 33.8f;
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);
        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        /// <summary>
        /// Each subscriber gets every raw result converted through SpindownResultFactory.Create.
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
        /// Ignored while a spindown is running; RequestSpindown itself has no such check.
        /// </summary>
        public void Calibrate()
        {
            if (!IsCalibrating)
            {
                RequestSpindown();
            }
        }
        
        /// <summary>
        /// Runs the failure path without checking IsCalibrating, so failure subscribers receive a
        /// null result even when no calibration is running.
        /// </summary>
        public void CancelCalibration()
        {
            DoCalibrationError(null);
        }
        
        /// <summary>
        /// IsCalibrating is set before the sequence starts because DoCalibrationResult discards
        /// results unless it is true.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            IsCalibrating = true;
            // Replay(1) followed at once by Connect makes the sequence hot. The subscribe body
            // runs now and sends StartCalibration once. Each later subscriber gets the latest
            // update and then everything that follows.
            var spindown = Observable.Create<ISpindownUpdate>(observer =>
            {
                _smartControlControlPoint.StartCalibration();
                observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.Requested});
                
                // Only the first true readiness value becomes InProgress. False values, such as
                // the ones sent when calibration ends, are filtered out.
                var calibrationReady = IsCalibrationReady
                    .Where(ready => ready)
                    .FirstAsync().Subscribe(_ =>
                    {
                        observer.OnNext(new SpindownUpdate {Status = SpindownUpdateStatus.InProgress});
                    });
                
                // Amb subscribes to both streams and keeps whichever emits first. FirstAsync then
                // takes that single result, so a success or a failure produces one Completed
                // update followed by completion.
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

                // Disposing the sequence's subscription also drops both inner watchers.
                return Disposable.Create(() =>
                {
                    calibrationReady.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            spindown.Connect();
            // Announced after Connect, so a watcher that subscribes right away gets the Requested
            // update from the replay buffer.
            _spindownRequested.OnNext(spindown);
            return spindown;
        }
        
        public void CancelSpindown()
        {
        }
        
        /// <summary>
        /// A null mode is ignored. SetMode runs before CurrentTrainerMode is recorded and the
        /// change is published, so subscribers see a mode that has already been applied.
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
        
        public void SetErgMode(IErgMode ergMode)
        {
            // Power is narrowed to ushort for the control point, so values outside 0 to 65535 do
            // not arrive unchanged.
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
        /// Mode changes are handled on the task-pool scheduler. The handler reads
        /// deviceController.TrainerMode at that moment instead of the event payload, so a burst of
        /// changes applies the controller's current mode each time. The measurement streams are
        /// forwarded to the controller as they are.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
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
        /// Drops results that arrive outside a calibration. Readiness and IsCalibrating are cleared
        /// before the result is published, so completed-stream handlers already see the device
        /// idle, with SpindownTime and LastCalibration updated.
        /// </summary>
        private void DoCalibrationResult(IKineticSpindownResult result)
        {
            if (!IsCalibrating)
            {
                return;
            }

            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;

            LastCalibration = DateTime.UtcNow;
            SpindownTime = result.Time;
            _spindownCompletedSubject.OnNext(result);
        }

        /// <summary>
        /// Has no IsCalibrating check. It clears readiness and calibration state, then publishes
        /// the result, which is null when called from a disconnect or from CancelCalibration.
        /// </summary>
        private void DoCalibrationError(IKineticSpindownResult result)
        {
            _isCalibrationReady.OnNext(false);
            IsCalibrating = false;

            _spindownFailureSubject.OnNext(result);
        }
    }
}
