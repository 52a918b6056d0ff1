/*
 * Models a power meter that also reports cadence, speed, pedal balance, pedal force angle and
 * rider position, and supports manual zero calibration. Each incoming page goes to the first
 * matching page handler, which reports through callbacks or through the device passed to Handle.
 * The resulting values are published on subjects that SubscribeToSubjects wires to a data monitor
 * and the device controller. On connection it tries to enable cycling dynamics through either a
 * manufacturer-specific path or an advanced capabilities 2 path, then raises the channel rate to
 * about 8 Hz. Subscriptions tied to one connection live in _keptWhileConnected, which is purged
 * when the Connected state is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.ProductDifferences;
using ElneTia.Devices.Platform.ANT.Commands;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;
using ElneTia.Devices.Platform.ANT.Pages;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client.Interfaces.WellKnown;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class PowerDevice : AbstractAntNonAndroidDevice, IUpdatablePowerDevice, IPowerDevice, IUpdatableCadenceDevice, ISpeedDevice, IHasWheelCircumference, IZeroCalibratable, IOffsetCalibratable, ICalibratable, IOptionalCadenceOnlyDevice, IPowerDeviceTrackingIfSpeedIsActuallyAvailable
    {
        /// <summary>
        /// Used once, when the first non-null wheel rpm arrives, to hide devices of lower
        /// precedence.
        /// </summary>
        private IDeviceDiscoveryTracking _deviceDiscoveryTracking;

        /// <summary>
        /// Lets one calibration result be accepted even when no calibration was requested. It is
        /// set on the first success.
        /// </summary>
        private bool _hadInitialCalibration;
        /// <summary>
        /// Holds subscriptions that belong to the current connection; OnLeavingConnectedState
        /// purges it.
        /// </summary>
        private LifetimeManager _keptWhileConnected;

        /// <summary>
        /// Holds the two competing cycling dynamics detection subscriptions. Whichever path fires
        /// first purges this, so the other path cannot also act.
        /// </summary>
        private LifetimeManager _keptWhileDetectingCyclingDynamics;
        private readonly IActionTracker _actionTracker;

        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject;

        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject;

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;

        public double WheelCircumference { get; set; }

        /// <summary>
        /// Null until the first manufacturer page arrives; while it is null, IsCalibrationSupported
        /// reports true.
        /// </summary>
        private ManufacturerDataPageContent _manufacturerData;

        private IProductBehavior _productSpecific;

        /// <summary>
        /// Calibration timeout timer. Calibrate creates it, and it is disposed and nulled when the
        /// calibrate command succeeds or when the timeout fires.
        /// </summary>
        private Timer _calibrationTimer;

        /// <summary>
        /// Behavior subject that starts false. It goes true when the calibrate command succeeds and
        /// back to false on success or failure.
        /// </summary>
        protected readonly ISubject<bool> IsCalibrationReadySubject;

        protected readonly ISubject<IZeroCalibrationResult> CalibrationFailureSubject;

        protected readonly ISubject<IZeroCalibrationResult> CalibrationCompletedSubject;

        private readonly IFileLogger _fileLogger;

        public PowerDevice(SharedCreationParameters sharedParams, string id)
            : base(sharedParams, id, "Power Meter", SensorType.Power, DeviceCategory.Power, true)
        {
            _deviceDiscoveryTracking = sharedParams.DeviceDiscoveryTracking;
            _actionTracker = sharedParams.ActionTracker;
            _keptWhileConnected = new LifetimeManager();
            _keptWhileDetectingCyclingDynamics = new LifetimeManager();
            _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
            _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
            _powerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
            IsCalibrationReadySubject = new BehaviorSubject<bool>(false);
            CalibrationFailureSubject = new Subject<IZeroCalibrationResult>();
            CalibrationCompletedSubject = new Subject<IZeroCalibrationResult>();
            _productSpecific = ProductBehaviors.Default;
            WheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;

            // Groups the pedal force aggregator and the capabilities 2 handler with this device,
            // so the same instances serve page handling and the connect and disconnect callbacks
            // below.
            var handlers = new ConnectionStateHandlers
            {
                device = this,
                leftRightPedalForceAggregator = new LeftRightPedalForceAggregator(PedalForceAngleSubject.OnNext),
                advancedCapabilities2PageHandler = new AdvancedCapabilities2PageHandler()
            };
            // Order matters: HandlePage gives each page to the first handler whose CanHandle
            // accepts it.
            PageHandlers.Add(new PowerOnlyPageHandler(UpdateCadence, UpdatePower, UpdateRightBalance));
            PageHandlers.Add(new WheelPowerPageHandler());
            PageHandlers.Add(new CrankPowerPageHandler());
            PageHandlers.Add(new CtfPageHandler());
            PageHandlers.Add(new CalibrationPageHandler());
            PageHandlers.Add(handlers.advancedCapabilities2PageHandler);
            PageHandlers.Add(new PedalForceAnglePageHandler(handlers.leftRightPedalForceAggregator.NotifyPedalForceAngle));
            PageHandlers.Add(new PedalPositionPageHandler(UpdateRiderPosition));

            // Only the first manufacturer data sample picks the product behavior.
            ManufacturerData.FirstAsync().Subscribe(UpdateManufacturerData);
            // Each state change seen while State is Connected restarts cycling dynamics detection.
            // Each one seen while State is not Connected resets pedal force and rider position.
            DeviceStateChanged.Where(IsConnected).Subscribe(handlers.DetectCyclingDynamics);
            DeviceStateChanged.Where(IsNotConnected).Subscribe(handlers.ResetOnDisconnected);
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // Releases connection-scoped subscriptions, such as the 8 Hz follow-up and detection.
            // A calibration still running is then reported as a failure with a null result.
            _keptWhileConnected.Purge();
            if (IsCalibrating)
            {
                DoCalibrationFailure(null);
            }
        }

        private void GetAdvancedCapabilities2()
        {
            // Each command helper looks up the channel assigned to this id and does nothing when
            // there is none.
            var channel = AntChannelTracker.GetChannelFor(this.Id);

            if (channel == null)
            {
                return;
            }

            var command = new SingleMessageCommandUsingOpenChannel((byte) channel, AntConnector, this.AntHardwareConnector);

            // The reply is expected on the capabilities 2 handler's Results stream, which
            // DetectCyclingDynamics subscribes to before calling this.
            command.Message = new GetAdvancedCapabilities2((byte) channel);

            ANTCommandQueue.Enqueue(command);
        }

        private void SetAdvancedCapabilitiesGarminThenTransmit8HzCommand()
        {
            var channel = AntChannelTracker.GetChannelFor(this.Id);

            if (channel == null)
            {
                return;
            }

            var command = new SingleMessageCommandUsingOpenChannel((byte) channel, AntConnector, this.AntHardwareConnector);

            // Requests 8 Hz transmission, power phase and rider position through the
            // manufacturer-specific message. Platform center offset is passed as null.
            command.Message = new SetAdvancedCapabilitiesGarmin((byte) channel, transmitAt4Hz: false, transmitAt8Hz: true, powerPhaseEnabled: true, platformCenterOffsetEnabled: null, riderPositionEnabled: true);

            // The rate change runs only after the meter accepts the command. Registering it with
            // the connection lifetime ties it to the disconnect purge.
            _keptWhileConnected.Register(
                command.Success.Subscribe(ChangeTransmissionRateTo8Hz));

            ANTCommandQueue.Enqueue(command);
        }

        private void SetAdvancedCapabilities2ThenTransmit8Hz()
        {
            var channel = AntChannelTracker.GetChannelFor(this.Id);

            if (channel == null)
            {
                return;
            }

            var command = new SingleMessageCommandUsingOpenChannel((byte) channel, AntConnector, this.AntHardwareConnector);

            // Same request as the manufacturer-specific variant, sent as the
            // SetAdvancedCapabilities2 message.
            command.Message = new SetAdvancedCapabilities2((byte) channel, transmitAt4Hz: false, transmitAt8Hz: true, powerPhaseEnabled: true, platformCenterOffsetEnabled: null, riderPositionEnabled: true);

            _keptWhileConnected.Register(
                command.Success.Subscribe(ChangeTransmissionRateTo8Hz));
            ANTCommandQueue.Enqueue(command);
        }

        private void ChangeTransmissionRateTo8Hz(IANTCommand a)
        {
            var channel = AntChannelTracker.GetChannelFor(this.Id);

            if (channel == null)
            {
                return;
            }

            var command = new SingleMessageCommandUsingOpenChannel((byte) channel, AntConnector, this.AntHardwareConnector);

            // Halving the period doubles the rate: 32768 / 8182 is about 4.00 Hz, while 32768 /
            // 4091 is about 8.01 Hz. This matches the 8 Hz transmission just requested.
            command.Message = new AssignMessagePeriod((byte) channel, 8182 / 2);

            ANTCommandQueue.Enqueue(command);
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The monitor is stored when enumeration reaches this item, so it exists before the
            // three monitor subscriptions that follow.
            yield return this.DeviceDataMonitor = new DeviceDataMonitor(this, _actionTracker);
            
            yield return PowerUpdated.Subscribe(this.DeviceDataMonitor.Updated);
            yield return SpeedUpdated.Subscribe(this.DeviceDataMonitor.Updated);
            yield return CadenceUpdated.Subscribe(this.DeviceDataMonitor.Updated);

            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
            
            // Pedal force angle, balance and rider position go only to the controller, not to the
            // data monitor.
            yield return this.PedalForceAngle.Subscribe(pd =>
            {
                deviceController.SendDevicePedalForceAngleUpdate(this, pd);
            });

            yield return PedalPowerRightBalance.Subscribe(value =>
            {
                deviceController.SendDevicePedalPowerRightBalanceUpdate(this, value);
            });
            yield return this.RiderPosition.Subscribe(rp =>
            {
                deviceController.SendDeviceRiderPositionUpdate(this, rp);
            });
        }

        /// <summary>
        /// Dropped unless connected, as power and speed updates are.
        /// </summary>
        public void UpdateCadence(int? cadence)
        {
            if (this.State == DeviceState.Connected)
            {
                _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
            }
        }

        public bool HasSpeed { get; private set; }

        /// <summary>
        /// The first non-null wheel rpm marks the meter as speed-capable and hides lower-precedence
        /// devices at that moment. While connected, speed is derived from the rpm and the current
        /// WheelCircumference. A null rpm publishes a null speed.
        /// </summary>
        public void UpdateSpeed(int? wheelRpm)
        {
            if (wheelRpm != null && HasSpeed == false)
            {
                HasSpeed = true;
                _deviceDiscoveryTracking.HideLowerPrecedenceDevices(this);
            }

            if (State == DeviceState.Connected)
            {
                _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, wheelRpm?.CalculateSpeed(WheelCircumference)));
            }
        }

        /// <summary>
        /// Unlike power and cadence, balance is published whatever the connection state.
        /// </summary>
        private void UpdateRightBalance(double? rightBalance)
        {
            this.PedalPowerRightBalanceSubject.OnNext(rightBalance);
        }

        public AutoZeroStatus AutoZeroStatus { get; private set; }
        public string SourceString => "Power Meter (ANT+)";

        public IObservable<IZeroCalibrationResult> ZeroCalibrationCompleted => CalibrationCompletedSubject;
        
        public IObservable<IZeroCalibrationResult> ZeroCalibrationFailure => CalibrationFailureSubject;

        public bool CalibrationUnavaliable { get; set; }

        public bool IsCadenceValid { get; internal set; }
        public bool OutputCadenceOnly { get; set; }

        /// <summary>
        /// Accepts a result while a calibration is running, or when none has succeeded yet. This
        /// means the first unsolicited result also sets the offset, while later unsolicited results
        /// are ignored.
        /// </summary>
        internal void DoCalibrationSuccess(IZeroCalibrationResult result)
        {
            if (IsCalibrating || !_hadInitialCalibration)
            {
                _hadInitialCalibration = true;
                IsCalibrationReadySubject.OnNext(false);

                //sometimes the AutoZero response could be received before the confirmation of the Calibration request so we cannot just check IsCalibrating here
                IsCalibrating = false;
                // Status, time and offset are stored before completion is published, so
                // subscribers read the new values.
                OnCalibrationSuccess(result);
                CalibrationCompletedSubject.OnNext(result);
            }
        }

        protected void OnCalibrationSuccess(IZeroCalibrationResult result)
        {
            AutoZeroStatus = result.AutoZeroStatus;
            this.LastCalibration = DateTime.UtcNow;
            this.Offset = result.Offset;
        }

        /// <summary>
        /// Fires 10 seconds after Calibrate unless the command's success disposed the timer first;
        /// it reports a null failure.
        /// </summary>
        void CalibrationTimeout()
        {
            _calibrationTimer?.Dispose();
            _calibrationTimer = null;
            DoCalibrationFailure(null);
        }

        /// <summary>
        /// Ignored while a calibration is running or when no channel exists. The timer bounds only
        /// the wait for the command's success. After that, readiness goes true and the outcome
        /// comes from DoCalibrationSuccess or DoCalibrationFailure.
        /// </summary>
        public virtual void Calibrate()
        {
            if (this.IsCalibrating)
            {
                return;
            }

            var channel = this.AntChannelTracker.GetChannelFor(this.Id);
            
            if (channel == null)
            {
                return;
            }

            // Set before the command is queued, so a second Calibrate call meanwhile returns
            // early.
            this.IsCalibrating = true;

            _calibrationTimer?.Dispose();
            _calibrationTimer = new Timer(this._deviceScheduler.GetEventLoopScheduler(), _ => CalibrationTimeout(), TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(-1) );

            var command = new ManualCalibrateCommand((byte) channel, AntConnector, this.AntHardwareConnector);
            command.Success.Subscribe(_ =>
            {
                _calibrationTimer?.Dispose();
                _calibrationTimer = null;
                IsCalibrationReadySubject.OnNext(true);
            });
            ANTCommandQueue.Enqueue(command);

            _calibrationTimer.Start(null);
        }

        /// <summary>
        /// Only publishes a null failure and clears the flags; no message is sent to the meter.
        /// </summary>
        public void CancelCalibration()
        {
            DoCalibrationFailure(null);
        }

        public IObservable<bool> IsCalibrationReady => IsCalibrationReadySubject;

        /// <summary>
        /// True until manufacturer data is known; after that, the selected product behavior
        /// decides.
        /// </summary>
        public virtual bool? IsCalibrationSupported => _manufacturerData != null ? _productSpecific.IsCalibrationSupported(_manufacturerData) : (bool?) true;

        /// <summary>
        /// Disconnect, timeout and cancel all call this with a null result. Readiness is cleared
        /// before the failure is published.
        /// </summary>
        internal void DoCalibrationFailure(IZeroCalibrationResult result)
        {
            IsCalibrationReadySubject.OnNext(false);
            IsCalibrating = false;
            CalibrationFailureSubject.OnNext(result);
        }

        public IObservable<ICalibrationResult> CalibrationFailure => CalibrationFailureSubject;

        public IObservable<ICalibrationResult> CalibrationCompleted => CalibrationCompletedSubject;

        public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
        {
            // Byte 0 of the payload selects the handler, so the payload must hold at least one
            // byte. A page that no handler accepts is dropped.
            PageHandlers.FirstOrDefault(h => h.CanHandle(antResponse, dataPayload[0]))?.Handle(antResponse, dataPayload, this);
        }

        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject ;

        public virtual void UpdatePower(int? power)
        {
            if (this.State == DeviceState.Connected)
            {
                _powerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power));
            }
        }

        public virtual IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdatedSubject;

        /// <summary>
        /// 32768 / 8182 is about 4.00 Hz, the rate used until ChangeTransmissionRateTo8Hz assigns a
        /// new period.
        /// </summary>
        public override ushort Period => 8182;

        private bool _isCalibrating;
        private readonly ISubject<bool> _isCalibratingChangedSubject = new BehaviorSubject<bool>(false);

        /// <summary>
        /// Publishes only on a real change, so IsCalibratingChanged never emits the same value
        /// twice in a row. The behavior subject replays the current value to new subscribers.
        /// </summary>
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

        public DateTime LastCalibration { get; protected set; }

        public int? Offset { get; set; }

        void UpdateRiderPosition(PedalPositionPageContent result)
        {
            RiderPositionSubject.OnNext(result.RiderPosition);
        }

        /// <summary>
        /// Replaces the default product behavior using the first manufacturer page, then
        /// republishes device information so listeners see the change.
        /// </summary>
        void UpdateManufacturerData(ManufacturerDataPageContent md)
        {
            _manufacturerData = md;
            _productSpecific = ProductBehaviors.Find(md);
            TrackingLastFileLogger.Log($"IProductBehavior of type {_productSpecific.GetType().Name} selected.", GetType().Name);
            DeviceInformationChangedSubject.OnNext(DeviceInformation);
        }

        /// <summary>
        /// Both predicates ignore their argument and read this device's current State.
        /// </summary>
        bool IsNotConnected(IDevice device)
        {
            return State != DeviceState.Connected;
        }

        bool IsConnected(IDevice device)
        {
            return State == DeviceState.Connected;
        }

        void OnGarminDeviceDetected(ManufacturerDataPageContent manufacturerId)
        {
            TrackingLastFileLogger.Log($"CyclingDynamics - Garmin power device detected, trying to enable legacy cycling dynamics.", GetType().Name);
            _keptWhileDetectingCyclingDynamics.Purge();
            SetAdvancedCapabilitiesGarminThenTransmit8HzCommand();
        }

        /// <summary>
        /// Cycling dynamics is enabled only when all four features are reported as supported.
        /// </summary>
        void OnAdvancedCapabilities2Received(AdvancedCapabilities2PageContent capabilities)
        {
            if (capabilities.TransmitAt4HzSupported && capabilities.TransmitAt8HzSupported
                                                    && capabilities.PowerPhaseSupported && capabilities.RiderPositionSupported)
            {
                TrackingLastFileLogger.Log($"CyclingDynamics - AdvCap2 support for cycling dynamics detected, enabling cycling dynamics.", GetType().Name);
                _keptWhileDetectingCyclingDynamics.Purge();
                SetAdvancedCapabilities2ThenTransmit8Hz();
            }
        }

        sealed class ConnectionStateHandlers
        {
            public LeftRightPedalForceAggregator leftRightPedalForceAggregator;
            public AdvancedCapabilities2PageHandler advancedCapabilities2PageHandler;
            public PowerDevice device;

            /// <summary>
            /// Clears pedal force state and publishes a null rider position, so consumers drop
            /// stale values after a disconnect.
            /// </summary>
            internal void ResetOnDisconnected(IDevice a)
            {
                leftRightPedalForceAggregator.NotifyReset();
                device.RiderPositionSubject.OnNext(null);
            }

            internal void DetectCyclingDynamics(IDevice a)
            {
                // Registering the detection lifetime with the connection lifetime ties the
                // detection subscriptions to the purge in OnLeavingConnectedState.
                device._keptWhileConnected.Register(device._keptWhileDetectingCyclingDynamics);
                // Path one: the first manufacturer page with id 1, logged as Garmin, purges
                // detection, which cancels path two, and sends the manufacturer-specific
                // capabilities command.
                device._keptWhileDetectingCyclingDynamics.Register(device.ManufacturerData
                    .FirstAsync(md => md.ManufacturerId == 1)
                    .Subscribe(manufacturerId =>
                    {
                        TrackingLastFileLogger.Log($"CyclingDynamics - Garmin power device detected, trying to enable legacy cycling dynamics.", device.GetType().Name);
                        device._keptWhileDetectingCyclingDynamics.Purge();
                        device.SetAdvancedCapabilitiesGarminThenTransmit8HzCommand();
                    }));
                // Path two: only the first capabilities 2 result is examined. If it lacks any of
                // the four features nothing is enabled here, but path one can still fire.
                device._keptWhileDetectingCyclingDynamics.Register(advancedCapabilities2PageHandler.Results.FirstAsync().Subscribe(capabilities =>
                {
                    if (capabilities.TransmitAt4HzSupported && capabilities.TransmitAt8HzSupported
                                                            && capabilities.PowerPhaseSupported && capabilities.RiderPositionSupported)
                    {
                        TrackingLastFileLogger.Log($"CyclingDynamics - AdvCap2 support for cycling dynamics detected, enabling cycling dynamics.", device.GetType().Name);

                        device._keptWhileDetectingCyclingDynamics.Purge();
                        device.SetAdvancedCapabilities2ThenTransmit8Hz();
                    }
                }));

                // Requested only after both subscriptions exist, so a quick reply is not missed.
                device.GetAdvancedCapabilities2();
            }
        }
    }
}
