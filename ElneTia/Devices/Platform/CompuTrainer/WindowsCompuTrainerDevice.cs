/*
 * Adapts a CompuTrainer connector to the device framework. Raw connector messages are parsed by a
 * MessageHandler into typed messages and shared through one published stream, which is then split
 * into data and button streams. Data messages feed the power, speed, cadence and heart-rate
 * observables, and each of these also emits a null value when the device enters the Interrupted
 * state. Button presses change the trainer mode, toggle play/pause and adjust intensity, while F3
 * alternates between starting calibration and reapplying the current mode. The constructor starts
 * a 5-second mode-polling heartbeat and a watchdog that moves a connected device to Interrupted
 * and begins reconnecting.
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
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using ElneTia.Devices.Platform.CompuTrainer.Messages;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.CompuTrainer
{
    public class WindowsCompuTrainerDevice : AbstractDevice, ITrainerDevice, IHeartRateDevice
    {
        private readonly IDeviceController _deviceController;
        private readonly ICompuTrainerConnector _connector;
        /// <summary>
        /// Backs TrainerModeChanged and is raised at the end of every SetTrainerMode call that gets
        /// a non-null mode.
        /// </summary>
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        private readonly IObservable<IOuputMessage> _messageStream;
        private readonly IObservable<DataMessage> _dataStream;
        private readonly IObservable<ButtonMessage> _buttonPressStream;
        private readonly IObservable<bool> _calibrationStartOrFinishStream;

        public WindowsCompuTrainerDevice(string id, IDeviceService deviceService,
            IDeviceController deviceController, ICompuTrainerConnector connector, IFileLogger fileLogger, IDeviceScheduler deviceScheduler)
            : base(id, deviceService, "CompuTrainer", NetworkType.CompuTrainer, SensorType.Trainer, DeviceCategory.Trainer, deviceScheduler)
        {
            _deviceController = deviceController;
            _connector = connector;

            var handler = new MessageHandler(fileLogger);

            // Drops messages with null Data, parses the rest, drops anything the handler cannot
            // parse, and moves delivery onto the task pool scheduler. Publish().RefCount() shares
            // one connector subscription among every subscriber below, connecting on the first
            // subscriber.
            _messageStream = _connector.ReceivedMessage
                .Where(m => m.Data != null)
                .Select(handler.GenerateMessage)
                .Where(message => message != null)
                .ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
                .Publish()
                .RefCount();

            _dataStream = _messageStream.OfType<DataMessage>();
            _buttonPressStream = _messageStream.OfType<ButtonMessage>();

            // Scan starts at false and flips on each F3 press, so the first press yields true
            // (start calibrating), the second false (finish), and the third true again. Scan keeps
            // state per subscription, so each subscriber counts from the presses it sees after it
            // subscribes.
            _calibrationStartOrFinishStream = _buttonPressStream
                .Where(m => m.CompuTrainerButton == CompuTrainerButton.F3)
                .Scan(false, (startCalibration, message) => !startCalibration);

            // These subscriptions are made once in the constructor and are not stored, so they
            // last as long as the message stream does.
            WatchForInterruption();
            StartHeartbeat();
            WatchForTrainerModeChangeButtons();
            WatchForCalibrationRequest();
            WatchForEndCalibrationRequest();

            #region Do Nothing, but Observe
            // The handlers are empty; each subscription only adds a subscriber to the shared
            // RefCount stream.
            _messageStream
                .OfType<ModeMessage>()
                .Subscribe(m => { });

            _messageStream
                .OfType<FoundMessage>()
                .Subscribe(m => { });

            _messageStream
                .OfType<ButtonMessage>()
                .Subscribe(m => { });

             _messageStream
                .OfType<DataMessage>()
                .Sample(TimeSpan.FromSeconds(5))
                .Subscribe(m => { });
            #endregion
        }

        public override string FriendlyId => "CompuTrainer";

        /// <summary>
        /// Plus and Minus change the mode only in standard mode, where they step the level through
        /// Increment or Decrement; in ERG mode the same buttons surface through
        /// IntensityChangeRequested instead. F2 toggles the mode: from ERG it goes to a new
        /// StandardMode, and from anything else it goes to a new ErgMode. A null from the ?.
        /// operators is ignored by SetTrainerMode.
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
                .Select(_ => CurrentTrainerMode is IErgMode ? (ITrainerMode) new StandardMode() : new ErgMode())
                .Subscribe(SetTrainerMode);
        }

        /// <summary>
        /// Buffer emits every InterruptTimeout seconds. If the device is Connected and that window
        /// held only ModeMessages, or nothing at all (All is true on an empty list), no data
        /// arrived, and the reconnect path starts.
        /// </summary>
        private void WatchForInterruption()
        {
            _messageStream
                .Buffer(TimeSpan.FromSeconds(InterruptTimeout), _deviceScheduler.GetTaskPoolScheduler())
                .Where(messages => State == DeviceState.Connected && messages.All(m => m is ModeMessage))
                .Subscribe(_ => ReconnectIfConnected());
        }

        /// <summary>
        /// Fires immediately and then every 5 seconds. The subscription is never disposed, so the
        /// GetMode request keeps going out regardless of the device state.
        /// </summary>
        private void StartHeartbeat()
        {
            Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(5), _deviceScheduler.GetTaskPoolScheduler())
                .Subscribe(_ => _connector.SendMessage(new GetModeMessage().ToString()));
        }

        /// <summary>
        /// Returns early when the device is already Disconnected or Interrupted, so repeated
        /// watchdog hits do not start extra reconnect loops.
        /// </summary>
        internal void ReconnectIfConnected()
        {
            if (State == DeviceState.Disconnected || State == DeviceState.Interrupted)
            {
                return;
            }

            TransitionToInterrupted();
            Reconnect();
        }

        /// <summary>
        /// Every 5 seconds, while the state stays Interrupted, it asks the connector to Locate the
        /// trainer. Each successful Locate asks the device service to connect this device.
        /// TakeWhile ends the loop on the first tick after the state leaves Interrupted.
        /// </summary>
        private void Reconnect()
        {
            Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(5), _deviceScheduler.GetTaskPoolScheduler())
                .TakeWhile(_ => State == DeviceState.Interrupted)
                .Where(_ => _connector.Locate())
                .Subscribe(_ => DeviceService.ConnectDevice(this));
        }

        /// <summary>
        /// The outcome watcher is subscribed before the connector is asked to connect, so an
        /// immediate ConnectedMessage or FailedMessage is not missed.
        /// </summary>
        public override void Connect()
        {
            WatchNextConnectionAttemptForSuccessOrFailure();
            TransitionToConnecting();
            _connector.Connect();
        }

        private void WatchNextConnectionAttemptForSuccessOrFailure()
        {
            // Amb follows whichever stream (connected or failed) produces first, and FirstAsync
            // takes a single message, so each call handles exactly one outcome. Success schedules
            // the Connected state and sets ERG mode at DefaultErgPower, which is 50. Failure calls
            // Connect again, which re-arms this watcher and retries with no delay or count limit.
            _messageStream
                .OfType<ConnectedMessage>()
                .Cast<IOuputMessage>()
                .Amb(_messageStream.OfType<FailedMessage>())
                .FirstAsync()
                .Subscribe(m =>
                {
                    if (m is ConnectedMessage)
                    {
                        TransitionToConnecting();
                        ScheduleTransitionToConnected();
                        SetErgMode(new ErgMode(DefaultErgPower));
                    }
                    else
                    {
                        Connect();
                    }
                });
        }

        /// <summary>
        /// The first, third and later odd F3 presses put the trainer into calibration mode.
        /// </summary>
        private void WatchForCalibrationRequest()
        {
            _calibrationStartOrFinishStream
                .Where(startCalibrating => startCalibrating)
                .Subscribe(startCalibrating =>
                {
                    _connector.SendMessage(new SetCalibrationMode().ToString());
                });
        }

        /// <summary>
        /// Each even F3 press ends calibration by reapplying CurrentTrainerMode, which resends its
        /// mode command and its load or gradient command.
        /// </summary>
        private void WatchForEndCalibrationRequest()
        {
            _calibrationStartOrFinishStream
                .Where(startCalibrating => !startCalibrating)
                .Subscribe(startCalibrating =>
                {
                    SetTrainerMode(CurrentTrainerMode);
                });
        }

        public override void Disconnect()
        {
            _connector.Stop();
            base.Disconnect();
        }

        /// <summary>
        /// Because this is an iterator, each subscription is made only as the caller enumerates the
        /// sequence. Mode changes from the controller are reapplied on the task pool, and device
        /// readings and button requests are forwarded to the controller.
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

        #region ITrainerDevice Implementation
        public ushort DefaultErgPower => 50;

        /// <summary>
        /// Null is ignored. The controller's mode is written only when it differs, so a mode that
        /// came from the controller is not written back to it. A mode that is neither ERG nor
        /// standard still reaches the controller and the subject, but sends no trainer command.
        /// </summary>
        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            if (trainerMode == null)
            {
                return;
            }

            if (!trainerMode.Equals(_deviceController.TrainerMode))
            {
                _deviceController.TrainerMode = trainerMode;
            }

            if (trainerMode is IErgMode)
            {
                SetErgMode(trainerMode as IErgMode);
            }
            if (trainerMode is IStandardMode)
            {
                SetStandardMode(trainerMode as IStandardMode);
            }

            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        /// <summary>
        /// Records the mode, then sends the ERG mode command before the load in watts, so the load
        /// applies to ERG mode.
        /// </summary>
        public void SetErgMode(IErgMode ergMode)
        {
            CurrentTrainerMode = ergMode;
            _connector.SendMessage(new SetErgModeMessage().ToString());
            _connector.SendMessage(new SetLoadMessage(ergMode.Power).ToString());
        }

        /// <summary>
        /// Sends the slope mode command, then the standard level cast to int as the gradient.
        /// </summary>
        public void SetStandardMode(IStandardMode standardMode)
        {
            CurrentTrainerMode = standardMode;
            _connector.SendMessage(new SetSlopeModeMessage().ToString());
            _connector.SendMessage(new SetGradientMessage((int)standardMode.Level).ToString());
        }

        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
        }

        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }
        /// <summary>
        /// Only ERG and standard are offered; SetResistanceMode does nothing.
        /// </summary>
        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Standard };
        public ITrainerMode CurrentTrainerMode { get; private set; }
        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.Three);
        public int TrainerTimeOffset => 0;
        #endregion

        #region IPowerDevice Implementation
        /// <summary>
        /// Each access builds a new merged observable. Power passes through unfiltered, and a
        /// transition to Interrupted emits a null update so consumers drop the last reading.
        /// </summary>
        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => Observable.Merge(
            _dataStream.Select(d => DeviceController.GeneratePowerUpdate(this, d.Power)),
            DeviceStateChanged
                .Where(d => d.State == DeviceState.Interrupted)
                .Select(_ => DeviceController.GeneratePowerUpdate(this, null)));
        #endregion

        #region ISpeedDevice Implementation
        public string SourceString { get; }
        public double WheelCircumference { get; set; }

        /// <summary>
        /// Unlike power, speed passes through DeviceValueFilter.Speed before the update is
        /// generated.
        /// </summary>
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => Observable
            .Merge(
                _dataStream.Select(
                    d => DeviceController.GenerateSpeedUpdate(this, DeviceValueFilter.Speed(d.Speed))),
                DeviceStateChanged
                    .Where(d => d.State == DeviceState.Interrupted)
                    .Select(_ => DeviceController.GenerateSpeedUpdate(this, null)));
        #endregion

        #region ICadenceDevice Implementation
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => Observable
            .Merge(_dataStream.Select(
                    d => DeviceController.GenerateCadenceUpdate(this, DeviceValueFilter.Cadence(d.Cadence))),
                DeviceStateChanged
                    .Where(d => d.State == DeviceState.Interrupted)
                    .Select(_ => DeviceController.GenerateCadenceUpdate(this, null)));
        #endregion

        #region IHeartRateDevice Implementation
        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated => Observable
            .Merge(_dataStream.Select(
                    d => DeviceController.GenerateHeartRateUpdate(this, DeviceValueFilter.HeartRate(d.HeartRate))),
                DeviceStateChanged
                    .Where(d => d.State == DeviceState.Interrupted)
                    .Select(_ => DeviceController.GenerateHeartRateUpdate(this, null)));
        #endregion

        public IObservable<Unit> PlayPauseToggleRequested => _buttonPressStream
            .Where(m => m.CompuTrainerButton == CompuTrainerButton.F1)
            .Select(_ => Unit.Default);

        /// <summary>
        /// Emits only in ERG mode: Plus gives +1 and Minus gives -1, so two Minus presses produce
        /// -1 and then -1.
        /// </summary>
        public IObservable<int> IntensityChangeRequested => _buttonPressStream
            .Where(m => (m.CompuTrainerButton == CompuTrainerButton.Minus ||
                         m.CompuTrainerButton == CompuTrainerButton.Plus) && CurrentTrainerMode is IErgMode)
            .Select(m => m.CompuTrainerButton == CompuTrainerButton.Plus ? 1 : -1)
            .Do(v => { });

        /// <summary>
        /// PauseRequested fires when calibration starts and PlayRequested fires when it ends. Each
        /// has its own Scan toggle, counting F3 presses from the moment it is subscribed.
        /// </summary>
        public IObservable<Unit> PauseRequested => _calibrationStartOrFinishStream
            .Where(start => start)
            .Select(_ => Unit.Default);

        public IObservable<Unit> PlayRequested => _calibrationStartOrFinishStream
            .Where(start => !start)
            .Select(_ => Unit.Default);
    }
}
