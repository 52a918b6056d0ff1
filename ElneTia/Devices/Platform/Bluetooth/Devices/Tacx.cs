/*
 * Exposes a Tacx trainer reached over Bluetooth as a full trainer device by running an ANT FE-C
 * FecDevice on top of Bluetooth characteristics instead of an ANT radio. The constructor builds a
 * TacxAntHardwareConnector that sends each outgoing ANT message as a write through TacxFecWrite.
 * Messages that connector reports as received reach FecDevice as AntResponse objects through
 * TacxMockAntConnector. The other ANT services FecDevice asks for are do-nothing implementations
 * defined below. Power, cadence, calibration, spindown and trainer-mode members delegate to
 * FecDevice, while speed goes through a private subject fed by the CyclingSpeedCadence
 * characteristic or by FecDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    /// <summary>
    /// Owns one FecDevice for its whole lifetime, so every delegating member reads or writes state
    /// held there rather than in this class.
    /// </summary>
    public class Tacx : AbstractBluetoothDevice, IUpdatableCadenceDevice, IFecCalibratable, ITrainerDevice, IRequiresRiderWeight
    {
        private readonly FecDevice _fecDevice;
        /// <summary>
        /// Holds whichever speed subscription can later be swapped out: the fallback pipeline in
        /// the non-Neo case, or the FecDevice subscription once the characteristic reports it is
        /// unavailable.
        /// </summary>
        private IDisposable _speedCadenceBehavior;
        private readonly TacxCyclingSpeedCadenceMeasurement _cyclingSpeedCadence;
        /// <summary>
        /// Single source behind SpeedUpdated, so outside subscribers keep their subscription when
        /// the feed behind it switches from the characteristic to FecDevice.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
        /// <summary>
        /// Emits on every public SetTrainerMode call, including calls made on behalf of the device
        /// controller.
        /// </summary>
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

        public Tacx(string id,
                    string name,
                    string advertisingName,
                    DeviceService deviceService,
                    IBluetoothAdapter hardwareConnector,
                    IDeviceScheduler deviceScheduler,
                    bool usesNeoBehavior,
                    IActionTracker actionTracker)
                    : base(id,
                           deviceService,
                           hardwareConnector,
                           name,
                           advertisingName,
                           SensorType.Tacx,
                           DeviceCategory.Trainer,
                           deviceScheduler)
        {
            SourceString = name;
            UsesNeoBehavior = usesNeoBehavior;
            // The write and notify characteristics are created first because the hardware
            // connector needs the writer, FecDevice needs the connector, and both characteristics
            // then need FecDevice.
            var tacxFecWrite = new TacxFecWrite();
            var tacxFecNotify = new TacxFecNotify();
            var hardwareConnector1 = new TacxAntHardwareConnector(tacxFecWrite);
            var aNTCommandQueue = new ANTCommandQueue(TrackingLastFileLogger.LastInstance);
            // Every ANT service in these parameters except the scheduler, command queue and action
            // tracker is a local implementation that does nothing or gives fixed answers, since no
            // ANT radio or channel exists here.
            var sharedCreationParameters = new AbstractAntNonAndroidDevice.SharedCreationParameters(new TacxMockDeviceService(), deviceScheduler, new NullAntDeviceIdentityChangedListener(), new TacxMockAntChannelTracker(), new TacxMockAntConnector(hardwareConnector1), hardwareConnector1, aNTCommandQueue, new TacxMockDeviceDiscoveryTracking(), actionTracker);
            _fecDevice = new FecDevice(sharedCreationParameters, id);
            // These back references can only be set now that FecDevice exists; the characteristics
            // are created before it.
            tacxFecWrite.FecDevice = _fecDevice;
            tacxFecNotify.FecDevice = _fecDevice;
            tacxFecNotify.TacxAntHardwareConnector = hardwareConnector1;
            // This reads WheelCircumference from _fecDevice, so it must come after _fecDevice is
            // assigned. The WheelCircumference setter keeps it in step afterwards.
            var cyclingSpeedCadence = _cyclingSpeedCadence = new TacxCyclingSpeedCadenceMeasurement(WheelCircumference);
            // With Neo behavior, every speed reported by the characteristic is forwarded directly,
            // and this subscription is not kept in _speedCadenceBehavior.
            if (UsesNeoBehavior)
            {
                cyclingSpeedCadence.SpeedUpdated.Subscribe(speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            }
            else
            {
                // Otherwise characteristic speeds are combined, by the scheduler's clock and a
                // 1.2-second interval, with only those FecDevice speed updates whose value is
                // zero; the result is kept so it can be disposed if the characteristic turns out
                // to be unavailable.
                _speedCadenceBehavior = cyclingSpeedCadence.SpeedUpdated.WithFallbackDuringSilentInterval(() => _deviceScheduler.Now, TimeSpan.FromSeconds(1.2),
                                                                                                          _fecDevice.SpeedUpdated.Where(u => u.Value == 0).Select(u => u.Value))
                                                           .Subscribe(speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
                TrackingLastFileLogger.Log("Listening to CyclingSpeedCadence characteristic (legacy firmware)", "Tacx");
            }

            // Once the characteristic reports it is unavailable, speed comes from FecDevice for
            // every value, not just zero.
            cyclingSpeedCadence.Unavailable.Subscribe(_ =>
            {
                TrackingLastFileLogger.Log("CyclingSpeedCadence characteristic is not available, using FecDevice for device speed", "Tacx");
                // The stored subscription is disposed before being replaced, so FecDevice speed is
                // never forwarded twice by two subscriptions held here.
                if (_speedCadenceBehavior != null)
                {
                    _speedCadenceBehavior.Dispose();
                    _speedCadenceBehavior = null;
                }

                _speedCadenceBehavior = _fecDevice.SpeedUpdated.Subscribe(speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed.Value)));
            });
            // FecDevice's device-information changes are republished as this device's own.
            _fecDevice.DeviceInformationChanged.Subscribe(DeviceInformationChangedSubject.OnNext);
            // The speed characteristic, the notify characteristic and the write characteristic are
            // this device's characteristics.
            Characteristics = new List<ICharacteristic>
            {
                cyclingSpeedCadence,
                tacxFecNotify,
                tacxFecWrite
            };
        }

        /// <summary>
        /// FecDevice is told about the connection only when the base transition succeeds; a false
        /// result returns before FecDevice is touched.
        /// </summary>
        protected override bool TransitionToConnected()
        {
            if (!base.TransitionToConnected())
            {
                return false;
            }

            _fecDevice.ChildFecDeviceTransitionToConnected();
            return true;
        }

        /// <summary>
        /// On leaving the connected state, FecDevice's cadence, speed and power are set to null
        /// after the base handling.
        /// </summary>
        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            _fecDevice.UpdateCadence(null);
            _fecDevice.UpdateSpeed(null);
            _fecDevice.UpdatePower(null);

            // A calibration still running at disconnect is reported as failed with a null result.
            if (_fecDevice.IsCalibrating)
            {
                _fecDevice.DoCalibrationFailure(null);
            }
        }

        public string SourceString { get; }
        public bool UsesNeoBehavior { get; }
        public double WheelCircumference
        {
            get => _fecDevice.WheelCircumference;
            // The chained assignment gives both objects the same value: setting 2.1 stores 2.1 in
            // the speed characteristic and then 2.1 in FecDevice, so the getter, which reads
            // FecDevice, agrees with the speed calculation.
            set => _fecDevice.WheelCircumference = _cyclingSpeedCadence.WheelCircumference = value;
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
        public ITrainerMode CurrentTrainerMode
        {
            get => _fecDevice.CurrentTrainerMode;
            // Private, so outside code changes the mode only through the SetTrainerMode methods,
            // which also send the mode to FecDevice.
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

        public void UpdateCadence(int? cadence)
        {
            _fecDevice.UpdateCadence(cadence);
        }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _fecDevice.PowerUpdated;
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _fecDevice.CadenceUpdated;
        /// <summary>
        /// Unlike power and cadence, speed is served from the local subject, not FecDevice, because
        /// its source can change after construction.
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
        /// Cancelling is reported to FecDevice as a calibration failure with a null result, the
        /// same path taken when the device disconnects mid-calibration.
        /// </summary>
        public void CancelCalibration() => _fecDevice.DoCalibrationFailure(null);

        public IObservable<ISpindownUpdate> RequestSpindown() => _fecDevice.RequestSpindown();
        public void CancelSpindown() => _fecDevice?.CancelSpindown();

        /// <summary>
        /// FecDevice receives the mode before TrainerModeChanged emits, so subscribers reacting to
        /// the event see FecDevice already updated; it emits on every call, even if the mode is
        /// unchanged.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            _fecDevice.SetTrainerMode(trainerMode);
            _trainerModeChangedSubject.OnNext(trainerMode);
        }
        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;
        public void SetErgMode(IErgMode ergMode) => _fecDevice.SetErgMode(ergMode);
        public void SetStandardMode(IStandardMode standardMode) => _fecDevice.SetStandardMode(standardMode);
        public void SetResistanceMode(IResistanceMode resistanceMode) => _fecDevice.SetResistanceMode(resistanceMode);

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Controller mode changes are handled on a task-pool scheduler rather than the thread
            // that raised them; the event value is ignored and the controller's current
            // TrainerMode is read instead.
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ => SetTrainerMode(deviceController));
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        /// <summary>
        /// Both the base device's tracked subjects and FecDevice's own are sent null for the
        /// controller.
        /// </summary>
        public override void SendNullToTrackedSubjects(DeviceController deviceController)
        {
            base.SendNullToTrackedSubjects(deviceController);
            _fecDevice.SendNullToTrackedSubjects(deviceController);
        }

        /// <summary>
        /// Stores the controller's mode before applying it so CurrentTrainerMode already matches
        /// when FecDevice is updated.
        /// </summary>
        private void SetTrainerMode(IDeviceController deviceController)
        {
            CurrentTrainerMode = deviceController.TrainerMode;
            if (CurrentTrainerMode != null)
            {
                SetTrainerMode(CurrentTrainerMode);
            }
            else
            {
                // With no mode set on the controller, an ERG mode at DefaultErgPower is assigned
                // to the controller instead of being applied here directly.
                deviceController.TrainerMode = new Client.TrainerModes.ErgMode(DefaultErgPower);
            }
        }
    }

    /// <summary>
    /// Every method does nothing, IsDeviceDiscovered is false, and every property keeps its default
    /// value: null for the collections and observables, false for the flags.
    /// </summary>
    internal class TacxMockDeviceService : IDeviceService
    {
        internal TacxMockDeviceService()
        {
        }

        public void Dispose()
        {
        }

        public string Version { get; }
        public IEnumerable<IDevice> ConnectingDevices { get; }
        public IEnumerable<IDevice> InterruptedDevices { get; }
        public IEnumerable<IDevice> DisconnectingDevices { get; }
        public IEnumerable<IDevice> ConnectedDevices { get; }
        public IEnumerable<IDevice> DisconnectedDevices { get; }
        public IObservable<bool> LegacyAntDeviceConnected { get; }
        public IVirtualPowerDevice VirtualPowerDevice { get; }
        public bool HasAntSupport { get; }
        public bool HasBluegigaSupport { get; }
        public bool HasBluetoothSupport { get; }
        public void DiscoverDevices()
        {
        }

        public void DiscoverAntDevices()
        {
        }

        public void ConnectDevice(IDevice device)
        {
        }

        public void DisconnectDevice(IDevice device)
        {
        }

        public void DisconnectAll()
        {
        }

        public bool IsDeviceDiscovered(IDevice device) => false;

        public void SetTrainer(ITrainer trainer)
        {
        }

        public void SetAntNetwork(AntNetworkType antNetwork)
        {
        }

        public IObservable<IDevice> DeviceConnecting { get; }
        public IObservable<IDevice> DeviceConnected { get; }
        public IObservable<IDevice> DeviceDisconnected { get; }
        public IObservable<IDevice> DeviceInterrupted { get; }
        public IObservable<IDevice> DeviceStateChanged { get; }
        public IObservable<IDevice> DeviceTimeout { get; }
        public IObservable<IDevice> VirtualPowerDeviceConnected { get; }
        public IObservable<IDevice> VirtualPowerDeviceDisconnected { get; }
        public IObservable<bool> AntAvailable { get; }
        public IObservable<bool> BluegigaAvailable { get; }
        public IObservable<bool> BluetoothAvailable { get; }

        public void DoDeviceConnecting(IDevice device)
        {
        }

        public void DoDeviceConnected(IDevice device)
        {
        }

        public void DoDeviceDisconnected(IDevice device)
        {
        }

        public void DoDeviceDisconnecting(IDevice device)
        {
        }

        public void DoDeviceInterrupted(IDevice device)
        {
        }

        public void DoDeviceLost(IDevice device)
        {
        }
    }

    /// <summary>
    /// Discovery events are empty sequences that complete at once; no device is ever reported
    /// discovered, and every device counts as prioritized.
    /// </summary>
    public class TacxMockDeviceDiscoveryTracking : IDeviceDiscoveryTracking
    {
        public IObservable<DiscoveredDevicesChangedEvent> DeviceDiscoveredOrLost { get; } = Observable.Empty<DiscoveredDevicesChangedEvent>();
        public IObservable<IDevice> DeviceDiscovered { get; } = Observable.Empty<IDevice>();
        public IObservable<IDevice> DeviceLost { get; } = Observable.Empty<IDevice>();
        public IEnumerable<IDevice> DiscoveredDevices { get; }
        public bool IsDeviceDiscovered(IDevice device) => false;
        public void DoDeviceDiscovered(IDevice device)
        {
        }
        public void DoDeviceLost(IDevice device, string reason = null)
        {
        }
        public bool IsDevicePrioritized(IDevice device) => true;
        public void HideLowerPrecedenceDevices(IDevice device)
        {
        }
    }

    /// <summary>
    /// Every id maps to channel 5, and no channel maps back to an id.
    /// </summary>
    internal class TacxMockAntChannelTracker : IAntChannelTracker
    {
        public byte? GetChannelFor(string id) => 5;
        public string GetIdForChannel(byte channel) => null;
        /// <summary>
        /// Reports success without calling openChannelCommandFactory, so no open-channel command is
        /// ever built or sent.
        /// </summary>
        public bool GetOrOpenChannel(string id, Func<byte, IANTCommand> openChannelCommandFactory) => true;
        /// <summary>
        /// Neither calls the close factory nor invokes onFinished.
        /// </summary>
        public void CloseChannel(string id, Func<byte, ANTCommand> closeChannelCommandFactory, Action onFinished = null)
        {
        }
        public void ClearChannelAssignments()
        {
        }
    }

    /// <summary>
    /// Only the response stream does any work; connect, discover and shutdown members do nothing.
    /// </summary>
    internal class TacxMockAntConnector : IAntConnector
    {
        private readonly IANTHardwareConnector _antHardwareConnector;
        private readonly ISubject<AntResponse> _responseReceivedSubject = new Subject<AntResponse>();

        internal TacxMockAntConnector(IANTHardwareConnector antHardwareConnector)
        {
            _antHardwareConnector = antHardwareConnector;
            // Each received message is wrapped as an AntResponse keyed by its first data byte and
            // stamped with the current UTC time; a message with empty Data would throw here.
            _antHardwareConnector.ReceivedMessage.Subscribe(message => _responseReceivedSubject.OnNext(AntResponse.Create(message.Data[0], DateTime.UtcNow, message)));
        }

        public void Init()
        {
        }
        public void ConnectDevice(AbstractAntNonAndroidDevice device)
        {
        }
        public void DisconnectDevice(AbstractAntNonAndroidDevice device)
        {
        }
        public bool IsBackgroundScanning { get; }
        public IObservable<AntResponse> ResposeReceived => _responseReceivedSubject;
        public void Shutdown(AntShutdownReason reason)
        {
        }
        public void RefreshDiscoveredDevices()
        {
        }
        public void SetAntNetwork(AntNetworkType antNetwork)
        {
        }
        public void DiscoverAntDevices()
        {
        }
    }

    /// <summary>
    /// Carries ANT traffic over Bluetooth: outgoing messages become control-point writes, and
    /// incoming ones enter through DoMessageReceived.
    /// </summary>
    internal class TacxAntHardwareConnector : IANTHardwareConnector
    {
        private readonly TacxFecWrite _tacxFecWrite;
        private ANTMessage _currentMessage;
        /// <summary>
        /// Counts consecutive sends of a message equal to _currentMessage; any different message
        /// resets it.
        /// </summary>
        private int _sendCount;
        private readonly ISubject<ANTMessage> _receivedMessage = new Subject<ANTMessage>();
        internal TacxAntHardwareConnector(TacxFecWrite tacxFecWrite)
        {
            _tacxFecWrite = tacxFecWrite;
        }

        public void Initialize()
        {
        }
        public ushort ChannelCount { get; }
        public IObservable<bool> IsAvailable { get; }
        public IObservable<bool> LegacyAntDeviceConnected { get; }
        public IObservable<ANTMessage> ReceivedMessage => _receivedMessage;
        /// <summary>
        /// The only path besides SendMessage that pushes a message onto ReceivedMessage.
        /// </summary>
        internal void DoMessageReceived(ANTMessage antMessage)
        {
            _receivedMessage.OnNext(antMessage);
        }

        /// <summary>
        /// Every message is written and true is returned, whether or not the write reaches the
        /// trainer.
        /// </summary>
        public bool SendMessage(ANTMessage message)
        {
            // Equality uses ANTMessage.Equals against the last message; the first call compares
            // with null and starts a new count.
            if (!message.Equals(_currentMessage))
            {
                _currentMessage = message;
                _sendCount = 0;
            }

            _tacxFecWrite.WriteAntMessageToControlPoint(message);
            // Example: sending A gives count 1 and no reply; sending A again gives 2 and a
            // synthesized reply; a third A gives 3 and another reply; then sending B resets to 0
            // and gives 1, no reply.
            if (++_sendCount >= 2)
            {
                // The synthesized reply carries the outgoing message's first data byte followed by
                // 1 and 5, and reaches subscribers exactly as a received message would.
                _receivedMessage.OnNext(new ANTMessage { Id = 0x40, Size = 0x03, Data = new[] { message.Data[0], (byte)1, (byte)5 } });
            }

            return true;
        }

        /// <summary>
        /// Burst and broadcast sends are refused by returning false.
        /// </summary>
        public bool SendBurstMessage(ANTBurstMessage msg) => false;

        public bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId) => false;

        /// <summary>
        /// Returns null rather than an empty list.
        /// </summary>
        public IList<IAntHandler> GetSupportedAntHandlers()
        {
            return null;
        }
    }
}
