/*
 * Presents a Tacx smart trainer on Bluegiga BLE as a power, cadence, speed, calibration and
 * trainer-mode device by wrapping an internal FecDevice, to which almost every member forwards.
 * The constructor links the FE-C write and notify characteristics to that FecDevice through one
 * TacxAntHardwareConnector. Speed is the exception: it comes from the cycling speed cadence
 * characteristic, with a NEO path, a legacy path that can fall back to FEC zero speeds, and a
 * switch to FEC speed alone once the characteristic reports itself unavailable. Mode changes from
 * the device controller reach the FecDevice and are republished on TrainerModeChanged.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Bluegiga;
using JetBrains.Annotations;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Extensions;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    [UsedImplicitly]
    public class Tacx : AbstractBluegigaDevice, IPowerDevice, IUpdatableCadenceDevice, IFecCalibratable, ISpeedDevice, IHasWheelCircumference,
        ITrainerDevice, IRequiresRiderWeight
    {
        #region Private Fields

        /// <summary>
        /// Holds the FE-C state behind power, cadence, calibration, rider weight and trainer modes.
        /// It must exist before WheelCircumference is read, because that getter reads it.
        /// </summary>
        private readonly FecDevice _fecDevice;

        /// <summary>
        /// The one active speed subscription. It is replaced when the characteristic becomes
        /// unavailable, and disposing the old one first keeps two sources from feeding speed at
        /// once.
        /// </summary>
        private IDisposable _speedCadenceBehavior;

        /// <summary>
        /// Turns wheel revolutions into speed, so the WheelCircumference setter keeps it in step.
        /// </summary>
        private readonly TacxCyclingSpeedCadenceMeasurement _tacxCyclingSpeedCadenceCharacteristic;

        /// <summary>
        /// Backs SpeedUpdated, so the speed source can be switched without consumers having to
        /// resubscribe.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject =
            new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        /// <summary>
        /// Fires in SetTrainerMode only after the FecDevice has accepted the mode, so an exception
        /// there suppresses the event.
        /// </summary>
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

        #endregion

        #region Public Constructors

        public Tacx(string id, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler, bool usesNeoBehavior, ElneTia.Interfaces.IActionTracker actionTracker) :
            base(id, deviceService, hardwareConnector, name, SensorType.Trainer, DeviceCategory.Trainer, deviceScheduler)
        {
            var tacxFecWriteCharacteristic = new TacxFecWrite();
            var tacxFecNotifyCharacteristic = new TacxFecNotify();
            UsesNeoBehavior = usesNeoBehavior;
            // The connector is built around the write characteristic and later handed to the
            // notify characteristic as well, so both FE-C directions share it.
            var hardwareConnectorAnt = new TacxAntHardwareConnector(tacxFecWriteCharacteristic);
            var antCommandQueue = new ANTCommandQueue(TrackingLastFileLogger.LastInstance);
            // Bundles the scheduler, the connector (passed once wrapped and once bare), the
            // command queue and the action tracker with the Tacx-specific service, tracker and
            // discovery objects that FecDevice needs.
            var sharedParams = new AbstractAntNonAndroidDevice.SharedCreationParameters(
                new TacxMockDeviceService(),
                deviceScheduler,
                new NullAntDeviceIdentityChangedListener(),
                new TacxMockAntChannelTracker(),
                new TacxMockAntConnector(hardwareConnectorAnt),
                hardwareConnectorAnt,
                antCommandQueue,
                new TacxMockDeviceDiscoveryTracking(),
                actionTracker);

            _fecDevice = new FecDevice(
                sharedParams,
                id
            );

            // The characteristics can only be given the FecDevice after it is built, since
            // FecDevice depends on the connector that wraps the write characteristic.
            tacxFecWriteCharacteristic.FecDevice = _fecDevice;

            tacxFecNotifyCharacteristic.FecDevice = _fecDevice;
            tacxFecNotifyCharacteristic.TacxAntHardwareConnector = hardwareConnectorAnt;
            // WheelCircumference here reads the FecDevice's value, giving the characteristic its
            // starting circumference.
            var tacxCyclingSpeedCadenceCharacteristic = _tacxCyclingSpeedCadenceCharacteristic = new TacxCyclingSpeedCadenceMeasurement(WheelCircumference);

            // NEO path: speed comes from the characteristic alone, with no fallback.
            if (UsesNeoBehavior)
            {
                _speedCadenceBehavior = tacxCyclingSpeedCadenceCharacteristic.SpeedUpdated.Subscribe(speed =>
                {
                    _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed));
                });
                TrackingLastFileLogger.Log("Listening to CyclingSpeedCadence characteristic (NEO)", "Tacx");
            }
            else
            {

                // The extension gets the scheduler clock, a 1.2 s interval and a fallback stream
                // made only of FecDevice speed updates whose value is 0. Nonzero FEC speeds
                // therefore never reach subscribers on this path.
                _speedCadenceBehavior = tacxCyclingSpeedCadenceCharacteristic.SpeedUpdated
                    .WithFallbackDuringSilentInterval(() => _deviceScheduler.Now, TimeSpan.FromSeconds(1.2),
                        _fecDevice.SpeedUpdated.Where(u => u.Value == 0).Select(u => u.Value))
                    .Subscribe(speed =>
                    {
                        _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed));
                    });
                TrackingLastFileLogger.Log("Listening to CyclingSpeedCadence characteristic (legacy firmware)", "Tacx");
            }

            // Whichever path was chosen, an unavailable signal disposes it and forwards every
            // FecDevice speed instead.
            tacxCyclingSpeedCadenceCharacteristic.Unavailable.Subscribe(_ =>
            {
                TrackingLastFileLogger.Log($"CyclingSpeedCadence characteristic is not available, using FecDevice for device speed", "Tacx");
                _speedCadenceBehavior?.Dispose();
                _speedCadenceBehavior = null;
                _speedCadenceBehavior = _fecDevice.SpeedUpdated.Subscribe(speed =>
                {
                    _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed.Value));
                });
            });

            // Device information such as identity details is taken from the FecDevice and reported
            // as this device's own.
            _fecDevice.DeviceInformationChanged.Subscribe(DeviceInformationChangedSubject.OnNext);

            Characteristics = new List<ICharacteristic>
            {
                tacxCyclingSpeedCadenceCharacteristic,
                tacxFecNotifyCharacteristic,
                tacxFecWriteCharacteristic
            };
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// The FecDevice is moved to connected only when the base transition succeeds. A false
        /// result leaves it untouched.
        /// </summary>
        protected override bool TransitionToConnected()
        {
            if (!base.TransitionToConnected()) return false;

            _fecDevice.ChildFecDeviceTransitionToConnected();
            return true;
        }

        /// <summary>
        /// Pushes null cadence, speed and power so consumers do not keep the last live values. An
        /// in-progress calibration is reported as failed.
        /// </summary>
        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();

            _fecDevice.UpdateCadence(null);
            _fecDevice.UpdateSpeed(null);
            _fecDevice.UpdatePower(null);

            if (_fecDevice.IsCalibrating) _fecDevice.DoCalibrationFailure(null);
        }

        public string SourceString => Name;
        public bool UsesNeoBehavior { get; }

        /// <summary>
        /// The chained assignment sets the characteristic first and then the FecDevice to the same
        /// value, while the getter reads only the FecDevice.
        /// </summary>
        public double WheelCircumference
        {
            get => _fecDevice.WheelCircumference;
            set => _fecDevice.WheelCircumference = _tacxCyclingSpeedCadenceCharacteristic.WheelCircumference = value;
        }

        public DateTime LastCalibration => _fecDevice.LastCalibration;
        public bool? IsCalibrationSupported => _fecDevice.IsCalibrationSupported;

        public PowerMatch PowerMatch
        {
            get => _fecDevice.PowerMatch;
            set => _fecDevice.PowerMatch = value;
        }

        public int MatchOffset
        {
            get => _fecDevice.MatchOffset;
            set => _fecDevice.MatchOffset = value;
        }

        /// <summary>
        /// The setter is private, so outside callers change the mode through SetTrainerMode, which
        /// also raises TrainerModeChanged.
        /// </summary>
        public ITrainerMode CurrentTrainerMode
        {
            get => _fecDevice.CurrentTrainerMode;
            private set => _fecDevice.CurrentTrainerMode = value;
        }

        public TrainerMode[] SupportedModes => _fecDevice.SupportedModes;

        public ITrainerMode DefaultTestMode => _fecDevice.DefaultTestMode;

        public int TrainerTimeOffset => _fecDevice.TrainerTimeOffset;

        public ushort DefaultErgPower => _fecDevice.DefaultErgPower;

        public int? Offset
        {
            get => _fecDevice.Offset;
            set => _fecDevice.Offset = value;
        }

        public bool IsCalibrating => _fecDevice.IsCalibrating;


        public double RiderWeight
        {
            get => _fecDevice.RiderWeight;
            set => _fecDevice.RiderWeight = value;
        }

        public void UpdateCadence(int? cadence) => _fecDevice.UpdateCadence(cadence);

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _fecDevice.PowerUpdated;

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _fecDevice.CadenceUpdated;
        /// <summary>
        /// The only update stream not taken straight from the FecDevice. See _speedUpdatedSubject.
        /// </summary>
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;

        public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _fecDevice.SpindownRequested;
        public float CalibrateReadySpeed => _fecDevice.CalibrateReadySpeed;
        public IObservable<float> CalibrateReadySpeedChanged => _fecDevice.CalibrateReadySpeedChanged;
        public IObservable<bool> IsCalibratingChanged => _fecDevice.IsCalibratingChanged;
        public IObservable<ICalibrationResult> CalibrationCompleted => _fecDevice.CalibrationCompleted;
        public IObservable<ISpindownResult> SpindownCompleted => _fecDevice.SpindownCompleted;
        public IObservable<IFecCalibrationResult> FecCalibrationCompleted => _fecDevice.FecCalibrationCompleted;
        public IObservable<ICalibrationResult> CalibrationFailure => _fecDevice.CalibrationFailure;
        public IObservable<ISpindownResult> SpindownFailure => _fecDevice.SpindownFailure;
        public IObservable<IFecCalibrationResult> FecCalibrationFailure => _fecDevice.FecCalibrationFailure;
        public IObservable<bool> IsCalibrationReady => _fecDevice.IsCalibrationReady;


        public void Calibrate() => _fecDevice.Calibrate();

        /// <summary>
        /// Cancelling is expressed as a calibration failure with a null argument, the same call
        /// used when the connection drops.
        /// </summary>
        public void CancelCalibration() => _fecDevice.DoCalibrationFailure(null);

        public IObservable<ISpindownUpdate> RequestSpindown() => _fecDevice.RequestSpindown();

        public void CancelSpindown()
        {
            _fecDevice?.CancelSpindown();
        }

        /// <summary>
        /// Raises TrainerModeChanged for every call, even if the mode equals the current one.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            _fecDevice.SetTrainerMode(trainerMode);
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        public void SetErgMode(IErgMode ergMode)
        {
            _fecDevice.SetErgMode(ergMode);
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
            _fecDevice.SetStandardMode(standardMode);
        }

        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            _fecDevice.SetResistanceMode(resistanceMode);
        }


        /// <summary>
        /// A lazy iterator: each subscription is made only when the caller enumerates it.
        /// Controller mode changes are observed on the task-pool scheduler, so applying them runs
        /// off the thread that raised them.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ => SetTrainerMode(deviceController));
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        /// <summary>
        /// Nulls both this device's tracked subjects and the FecDevice's.
        /// </summary>
        public override void SendNullToTrackedSubjects(DeviceController deviceController)
        {
            base.SendNullToTrackedSubjects(deviceController);
            _fecDevice.SendNullToTrackedSubjects(deviceController);
        }

        #endregion

        /// <summary>
        /// CurrentTrainerMode is first overwritten with the controller's mode, even when that is
        /// null. A null mode is replaced on the controller by an ErgMode at DefaultErgPower, and
        /// nothing is sent to the FecDevice during that call.
        /// </summary>
        private void SetTrainerMode(IDeviceController deviceController)
        {
            CurrentTrainerMode = deviceController.TrainerMode;
            if (CurrentTrainerMode != null)
            {
                SetTrainerMode(CurrentTrainerMode);
                return;
            }

            deviceController.TrainerMode = new ErgMode(DefaultErgPower);
        }
    }
}
