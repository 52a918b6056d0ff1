/*
 * Turns raw CompuTrainer connector messages into trainer and heart-rate device behaviour. Each
 * received message is parsed once into a typed message on a shared stream, which is then split
 * into data messages and button presses. Data messages become power, speed, cadence and heart-rate
 * updates, and a failed message produces null updates and starts a reconnect loop. Button presses
 * change the trainer mode, toggle calibration, and request play, pause or an intensity change.
 * SetTrainerMode keeps the device controller's mode, CurrentTrainerMode and the hardware in step.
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
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Devices.Platform.CompuTrainer.Messages;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.CompuTrainer
{
    public class CompuTrainerDevice : AbstractDevice, ITrainerDevice, IHeartRateDevice
    {
        private readonly IDeviceController _deviceController;
        private readonly ICompuTrainerConnector _connector;

        /// <summary>
        /// Shared through Publish and RefCount, so all subscribers use one subscription to the
        /// connector, and parsing runs once per received message.
        /// </summary>
        private readonly IObservable<Interfaces.IOuputMessage> _messageStream;
        private readonly IObservable<DataMessage> _dataStream;

        private readonly IObservable<ButtonMessage> _buttonPressStream;
        /// <summary>
        /// Each F3 press flips the flag, starting from false, so presses one, two and three give
        /// true, false, true. Scan keeps a separate accumulator for each subscriber, so the
        /// subscribers agree only if each of them subscribes before the first F3 press.
        /// </summary>
        private readonly IObservable<bool> _calibrationStartOrFinishStream;

        /// <summary>
        /// Emits each mode that SetTrainerMode applies, after the hardware commands for that mode
        /// have been sent.
        /// </summary>
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

        /// <summary>
        /// Holds the running reconnect poll. It is disposed before being replaced and again on
        /// Disconnect.
        /// </summary>
        private IDisposable _reconnectSubscription;

        public CompuTrainerDevice(string id,
            IDeviceService deviceService,
            IDeviceController deviceController,
            ICompuTrainerConnector connector,
            IFileLogger fileLogger, 
            IDeviceScheduler deviceScheduler) : base(id, deviceService, "CompuTrainer", NetworkType.CompuTrainer, SensorType.All, DeviceCategory.Trainer, deviceScheduler)
        {
            _deviceController = deviceController;
            _connector = connector;

            var messageHandler = new MessageHandler(fileLogger);
            // Messages without data are dropped before parsing, and messages that GenerateMessage
            // returns as null are dropped after it. ObserveOn moves every downstream handler onto
            // the task-pool scheduler.
            _messageStream = _connector.ReceivedMessage
                .Where(m => m.Data != null)
                .Select(messageHandler.GenerateMessage)
                .Where(message => message != null)
                .ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
                .Publish()
                .RefCount();

            _dataStream = _messageStream.OfType<DataMessage>();
            _buttonPressStream = _messageStream.OfType<ButtonMessage>();

            _calibrationStartOrFinishStream = _buttonPressStream
                .Where(m => m.CompuTrainerButton == CompuTrainerButton.F3)
                .Scan(false, (startCalibration, message) => !startCalibration);

            WatchForConnection();
            WatchForFailedMessages();
            WatchForTrainerModeChangeButtons();
            WatchForCalibrationRequest();
            WatchForEndCalibrationRequest();

            // These subscriptions hold the shared RefCount connection to the connector open for
            // the device's lifetime.
            _messageStream.OfType<ModeMessage>().Subscribe(m => {});
            _messageStream.OfType<FailedMessage>().Subscribe(m => {});
            _messageStream.OfType<FoundMessage>().Subscribe(m => {});
            _messageStream.OfType<ButtonMessage>().Subscribe(m => { });
            _messageStream.OfType<DataMessage>().Sample(TimeSpan.FromSeconds(5d)).Subscribe(m => { });
        }

        public override string FriendlyId => "CompuTrainer";

        /// <summary>
        /// In standard mode, Plus and Minus step the level through Increment and Decrement. In erg
        /// mode the same buttons go to IntensityChangeRequested instead. F2 switches between erg
        /// mode and standard mode, using each mode's parameterless constructor.
        /// </summary>
        private void WatchForTrainerModeChangeButtons()
        {
            _buttonPressStream
                .Where(m => m.CompuTrainerButton == CompuTrainerButton.Plus && CurrentTrainerMode is IStandardMode)
                .Select(_ => (CurrentTrainerMode as IStandardMode)?.Increment())
                .Subscribe(SetTrainerMode);

            _buttonPressStream
                .Where(m => m.CompuTrainerButton == CompuTrainerButton.Minus && CurrentTrainerMode is IStandardMode)
                .Select(_ => (CurrentTrainerMode as IStandardMode)?.Decrement())
                .Subscribe(SetTrainerMode);

            _buttonPressStream
                .Where(m => m.CompuTrainerButton == CompuTrainerButton.F2)
                .Select(_ => CurrentTrainerMode is IErgMode ? (ITrainerMode)new StandardMode() : new ErgMode())
                .Subscribe(SetTrainerMode);
        }

        private void WatchForFailedMessages()
        {
            _messageStream.OfType<FailedMessage>().Subscribe(m =>
            {
                ReconnectIfConnected();
            });
        }

        /// <summary>
        /// Does nothing once the device is disconnected or already interrupted. Repeated failed
        /// messages therefore start no new poll while one is already running.
        /// </summary>
        internal void ReconnectIfConnected()
        {
            if (State == DeviceState.Disconnected || State == DeviceState.Interrupted)
                return;
            
            TransitionToInterrupted();
            Reconnect();
        }
        
        /// <summary>
        /// The timer ticks at once and then every second. It stops when State reaches Connected.
        /// Locate is called only while the device is not connected. If Locate succeeds on several
        /// ticks before State changes, ConnectDevice is called on each of those ticks.
        /// </summary>
        private void Reconnect()
        {
            _reconnectSubscription?.Dispose();
            _reconnectSubscription = Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(1), _deviceScheduler.GetTaskPoolScheduler())
                .TakeWhile(_ => State != DeviceState.Connected)
                .Where(_ => State != DeviceState.Connected && _connector.Locate())
                .Subscribe(_ => DeviceService.ConnectDevice(this));
        }

        /// <summary>
        /// A device still in the default state connects directly. From any other state it connects
        /// only if TransitionToConnecting returns true.
        /// </summary>
        public override void Connect()
        {
            if (State == DeviceState.Connected)
                return;
            if (State == default(DeviceState))
                _connector.Connect();
            else if (TransitionToConnecting())
                _connector.Connect();
        }

        /// <summary>
        /// A connected message moves the device to connecting, schedules the move to connected, and
        /// puts the trainer in erg mode at DefaultErgPower. SetErgMode is called directly here, so
        /// neither the controller's TrainerMode nor TrainerModeChanged is updated.
        /// </summary>
        private void WatchForConnection()
        {
            _messageStream.OfType<ConnectedMessage>().Subscribe(m =>
            {
                TransitionToConnecting();
                ScheduleTransitionToConnected();
                SetErgMode(new ErgMode(DefaultErgPower));
            });
        }

        /// <summary>
        /// An F3 press that starts calibration sends the calibration-mode command to the trainer.
        /// </summary>
        private void WatchForCalibrationRequest()
        {
            _calibrationStartOrFinishStream
                .Where(startCalibrating => startCalibrating)
                .Subscribe(startCalibrating => _connector.SendMessage(new SetCalibrationMode().ToString()));
        }

        /// <summary>
        /// An F3 press that ends calibration re-applies CurrentTrainerMode. This resends that
        /// mode's commands, because the calibration command replaced them on the trainer.
        /// </summary>
        private void WatchForEndCalibrationRequest()
        {
            _calibrationStartOrFinishStream
                .Where(startCalibrating => !startCalibrating)
                .Subscribe(startCalibrating => SetTrainerMode(CurrentTrainerMode));
        }

        /// <summary>
        /// The reconnect poll is disposed before the connector, so no further Locate call or
        /// ConnectDevice request follows the disconnect.
        /// </summary>
        public override void Disconnect()
        {
            _reconnectSubscription?.Dispose();
            _connector.Dispose();

            base.Disconnect();
        }

        /// <summary>
        /// Connects the controller and this device in both directions. Controller mode changes are
        /// applied to the trainer, and the device's sensor updates and button requests are
        /// forwarded to the controller. SetTrainerMode assigns the controller's mode only when it
        /// differs, so re-applying the controller's own mode does not assign it again.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.TrainerModeChanged
                .ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
                .Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));

            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);

            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);

            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);

            yield return HeartRateUpdated.Subscribe(deviceController.SendDeviceHeartRateUpdate);

            yield return PlayPauseToggleRequested.Subscribe(deviceController.PlayPauseToggleRequestedSubject);

            yield return IntensityChangeRequested.Subscribe(deviceController.IntensityChangeRequestedSubject);

            yield return PlayRequested.Subscribe(deviceController.PlayRequestedSubject);

            yield return PauseRequested.Subscribe(deviceController.PauseRequestedSubject);
        }

        public ushort DefaultErgPower => 50;

        /// <summary>
        /// A null mode, such as the result of Increment on a non-standard mode, is ignored. A mode
        /// that is neither erg nor standard is still stored on the controller and emitted, but
        /// sends no command to the hardware.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            if (trainerMode == null)
                return;
            if (!trainerMode.Equals(_deviceController.TrainerMode))
                _deviceController.TrainerMode = trainerMode;

            if (trainerMode is IErgMode)
                SetErgMode(trainerMode as IErgMode);
            if (trainerMode is IStandardMode)
                SetStandardMode(trainerMode as IStandardMode);
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        /// <summary>
        /// The mode switch is sent before the load. For example, the default erg mode sends the erg
        /// command and then a load of 50.
        /// </summary>
        public void SetErgMode(IErgMode ergMode)
        {
            CurrentTrainerMode = ergMode;
            _connector.SendMessage(new SetErgModeMessage().ToString());
            _connector.SendMessage(new SetLoadMessage(ergMode.Power).ToString());
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
            CurrentTrainerMode = standardMode;
            _connector.SendMessage(new SetSlopeModeMessage().ToString());
            // The standard level enum is cast to an int to give the gradient value.
            _connector.SendMessage(new SetGradientMessage((int)standardMode.Level).ToString());
        }

        public void SetResistanceMode(IResistanceMode resistanceMode) {}
        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }
        
        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Standard };
        public ITrainerMode CurrentTrainerMode { get; private set; }
        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.Four);
        public int TrainerTimeOffset => 0;
        
        /// <summary>
        /// Each get builds a new pipeline on top of the shared message stream. Power is forwarded
        /// unfiltered, and each failed message emits a null power value.
        /// </summary>
        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated
        {
            get
            {
                return Observable.Merge(
                    _dataStream.Select(d => DeviceController.GeneratePowerUpdate(this, d.Power)),
                    _messageStream.OfType<FailedMessage>().Select(_ => DeviceController.GeneratePowerUpdate(this, null)));
            }
        }

        public string SourceString => Name;

        public double WheelCircumference { get; set; }

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated
        {
            get
            {
                // Unlike power, speed passes through DeviceValueFilter before the update is
                // created. A failed message emits null.
                return Observable.Merge(
                    _dataStream.Select(d => DeviceController.GenerateSpeedUpdate(this, DeviceValueFilter.Speed(d.Speed))),
                    _messageStream.OfType<FailedMessage>().Select(_ => DeviceController.GenerateSpeedUpdate(this, null)));
            }
        }

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated
        {
            get
            {
                // Cadence is filtered in the same way as speed, and a failed message emits null.
                return Observable.Merge(
                    _dataStream.Select(d => DeviceController.GenerateCadenceUpdate(this, DeviceValueFilter.Cadence(d.Cadence))),
                    _messageStream.OfType<FailedMessage>().Select(_ => DeviceController.GenerateCadenceUpdate(this, null)));
            }
        }

        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated
        {
            get
            {
                // Heart rate from the trainer's data messages is filtered too, and a failed
                // message emits null.
                return Observable.Merge(
                    _dataStream.Select(d => DeviceController.GenerateHeartRateUpdate(this, DeviceValueFilter.HeartRate(d.HeartRate))),
                    _messageStream.OfType<FailedMessage>().Select(_ => DeviceController.GenerateHeartRateUpdate(this, null)));
            }
        }

        /// <summary>
        /// Each F1 press emits one play/pause toggle request.
        /// </summary>
        public IObservable<Unit> PlayPauseToggleRequested { get { return _buttonPressStream.Where(m => m.CompuTrainerButton == CompuTrainerButton.F1).Select(_ => Unit.Default); } }
        public IObservable<int> IntensityChangeRequested
        {
            get
            {
                // Emits +1 for Plus and -1 for Minus, but only in erg mode. In standard mode the
                // same buttons change the level instead, so a single press never does both.
                return _buttonPressStream
                    .Where(m => (m.CompuTrainerButton == CompuTrainerButton.Minus || m.CompuTrainerButton == CompuTrainerButton.Plus) && CurrentTrainerMode is IErgMode)
                    .Select(m => m.CompuTrainerButton == CompuTrainerButton.Plus ? 1 : -1)
                    .Do(v => {});
            }
        }
        /// <summary>
        /// A paused workout runs while the trainer calibrates. Starting calibration with F3
        /// requests a pause, and ending it with the next F3 press requests play.
        /// </summary>
        public IObservable<Unit> PauseRequested { get { return _calibrationStartOrFinishStream.Where(start => start).Select(_ => Unit.Default); } }
        public IObservable<Unit> PlayRequested { get { return _calibrationStartOrFinishStream.Where(start => !start).Select(_ => Unit.Default); } }
    }
}
