/*
 * Models a sensor device as a connection state machine and exposes its readings as Rx observables
 * backed by subjects. Subclasses drive connection by calling the protected Transition methods.
 * Each transition sets State, publishes the device on DeviceStateChangedSubject and reports to
 * DeviceService, and returns false if the device is already in the target state.
 * RegisterController builds a DeviceControllerRegistration that attaches the subclass's
 * SubscribeToSubjects output to that controller. Deregistering disposes those subscriptions and
 * sends null readings for the device's power, cadence, heart rate and speed. Registrations are
 * changed under locks; State is not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Client
{
    public abstract class AbstractDevice : IDevice
    {
        /// <summary>
        /// Static, so one flag covers every device; when true, TransitionToConnected skips
        /// reapplying the trainer mode.
        /// </summary>
        public static bool RunningInEmbeddedService;

        protected readonly IDeviceService DeviceService;

        protected readonly IDeviceScheduler _deviceScheduler;

        /// <summary>
        /// Holds the subscriptions that link one device to one controller. The null-sending
        /// disposable is added last, so disposal in list order stops the subclass feeds first and
        /// then clears the controller's values rather than leaving stale readings.
        /// </summary>
        protected class DeviceControllerRegistration : IDisposable
        {
            private readonly AbstractDevice    _device;
            private readonly DeviceController  _deviceController;
            private readonly List<IDisposable> _subjectSubscriptions = new List<IDisposable>();

            public DeviceControllerRegistration(DeviceController deviceController, AbstractDevice device)
            {
                _device           = device;
                _deviceController = deviceController;
                Subscribe();
            }

            public void Dispose()
            {
                Unsubscribe();
            }

            public void Subscribe()
            {
                lock (_subjectSubscriptions)
                {
                    // A non-empty list means we are already subscribed, so repeated calls do not
                    // double the feeds; once Unsubscribe clears the list, Subscribe can attach
                    // again.
                    if (_subjectSubscriptions.Any())
                    {
                        return;
                    }

                    _subjectSubscriptions.AddRange(_device.SubscribeToSubjects(_deviceController));

                    //when our subscription is disposed null out the devices tracked values
                    _subjectSubscriptions.Add(Disposable.Create(() => _device.SendNullToTrackedSubjects(_deviceController)));
                }
            }

            public void Unsubscribe()
            {
                lock (_subjectSubscriptions)
                {
                    // Disposes in insertion order, so the subject subscriptions end before the
                    // final disposable sends nulls.
                    _subjectSubscriptions.ForEach(d => d.Dispose());
                    _subjectSubscriptions.Clear();
                }
            }
        }

        /// <summary>
        /// Each controller gets at most one registration per device; reads and writes happen under
        /// a lock on this dictionary.
        /// </summary>
        private readonly IDictionary<DeviceController, DeviceControllerRegistration> _registrations = new Dictionary<DeviceController, DeviceControllerRegistration>();

        /// <summary>
        /// The BehaviorSubjects start at null, so a late subscriber immediately gets "no reading"
        /// until the device pushes a value.
        /// </summary>
        private readonly ISubject<int?>  _signalStrengthSubject = new BehaviorSubject<int?>(null);
        /// <summary>
        /// Its current value also decides SupportsBatteryLevel.
        /// </summary>
        protected readonly BehaviorSubject<double?> BatteryLevelSubject = new BehaviorSubject<double?>(null);
        protected readonly BehaviorSubject<PedalForceAngleSummary> PedalForceAngleSubject = new BehaviorSubject<PedalForceAngleSummary>(null);
        protected readonly BehaviorSubject<double?> PedalPowerRightBalanceSubject = new BehaviorSubject<double?>(null);

        protected readonly BehaviorSubject<RiderPosition?> RiderPositionSubject = new BehaviorSubject<RiderPosition?>(null);
        //supporting multiple sources of network status reports should be impossible
        protected readonly ISubject<UserFriendlyNetworkType> UserFriendlyNetworkSubject = new ReplaySubject<UserFriendlyNetworkType>(1);
        protected readonly ISubject<string> HardwareVersionSubject = new BehaviorSubject<string>(null);
        protected readonly ISubject<string> SoftwareVersionSubject = new BehaviorSubject<string>(null);
        protected AbstractDevice(string id, IDeviceService deviceService, string name, NetworkType networkType, SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler)
        {
            DeviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _deviceScheduler = deviceScheduler;

            DeviceStateChangedSubject      = new Subject<IDevice>();
            DeviceInformationChangedSubject = new Subject<IDeviceInformation>();

            Id                = id;
            Name              = name;
            DeviceInformation = new DeviceInformation(id, name, networkType, deviceCategory, sensorType, DateTime.UtcNow);

            Network = networkType;
            State   = DeviceState.Disconnected;

            // Synchronize serializes notifications, so observers never get overlapping calls when
            // subclasses push values from different threads.
            PedalForceAngle       = PedalForceAngleSubject.Synchronize();
            PedalPowerRightBalance = PedalPowerRightBalanceSubject.Synchronize();
            RiderPosition         = RiderPositionSubject.Synchronize();

            TrackingLastFileLogger.Log($"Device constructed: {DeviceInformation}", GetType().Name);

            // Logs only the first non-null battery level; FirstAsync completes after that one
            // value.
            BatteryLevel.Where(v => v.HasValue)
                        .FirstAsync()
                        .Subscribe(d => { TrackingLastFileLogger.Log($"Battery level reported as {d}", GetType().Name); });

            // Bluegiga and Btle both map to Bluetooth, Ant maps to Ant, and every other network
            // type maps to Other.
            switch (Network)
            {
                case NetworkType.Ant:
                    UserFriendlyNetworkSubject.OnNext(UserFriendlyNetworkType.Ant);
                    break;

                case NetworkType.Bluegiga:
                case NetworkType.Btle:
                    UserFriendlyNetworkSubject.OnNext(UserFriendlyNetworkType.Bluetooth);
                    break;

                default:
                    UserFriendlyNetworkSubject.OnNext(UserFriendlyNetworkType.Other);
                    break;
            }
        }

        public abstract string FriendlyId { get; }

        public string Id { get; }


        public string Name { get; }

        /// <summary>
        /// True only while the last pushed battery value is non-null; pushing null later makes it
        /// false again.
        /// </summary>
        public bool SupportsBatteryLevel => BatteryLevelSubject.Value != null;

        public IDeviceInformation DeviceInformation { get; }

        public NetworkType Network { get; }

        public IObservable<UserFriendlyNetworkType> UserFriendlyNetwork => UserFriendlyNetworkSubject;

        public IObservable<int?> SignalStrength => _signalStrengthSubject;

        public IObservable<double?> BatteryLevel => BatteryLevelSubject;

        public IObservable<PedalForceAngleSummary> PedalForceAngle { get; }

        public IObservable<double?> PedalPowerRightBalance { get; }

        public IObservable<RiderPosition?> RiderPosition { get; }

        public virtual int InterruptTimeout => 5;

        /// <summary>
        /// Specify the number of seconds from the moment the device is connected where we must see its hardware / software version or it will
        /// result in a process terminating error
        /// </summary>
        public virtual int ProductIdentificationTimeoutInSeconds => Constants.TimeoutForProductIdentificationInSeconds;

        public IObservable<string> HardwareVersionChanged => HardwareVersionSubject;
        public IObservable<string> SoftwareVersionChanged => SoftwareVersionSubject;

        public abstract void Connect();
        protected abstract IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController);

        /// <summary>
        /// From Disconnected, Disconnecting or Interrupted this moves to Connecting, notifies
        /// observers and then the service. It returns false with no side effects if the device is
        /// already connecting or connected.
        /// </summary>
        protected bool TransitionToConnecting()
        {
            if (State == DeviceState.Connecting || State == DeviceState.Connected)
            {
                return false;
            }

            State = DeviceState.Connecting;
            DeviceStateChangedSubject.OnNext(this);

            DeviceService.DoDeviceConnecting(this);

            return true;
        }

        [Obsolete("Having the device put into the connected state on a non-cancellable timer introduces risk of race conditions.")]
        protected void ScheduleTransitionToConnected()
        {
            // Runs TransitionToConnected 0.25 seconds later on the task pool; the scheduling
            // handle is not kept.
            _deviceScheduler.GetTaskPoolScheduler().Schedule((string)null, TimeSpan.FromSeconds(0.25), (_, _) => TransitionToConnected());
        }

        /// <summary>
        /// Any state other than Connected, including Disconnected, jumps straight to Connected. A
        /// trainer's current mode is sent again before observers are told, so a reconnected trainer
        /// gets its mode back.
        /// </summary>
        protected virtual bool TransitionToConnected()
        {
            if (State == DeviceState.Connected)
            {
                return false;
            }

            State = DeviceState.Connected;

            if (!RunningInEmbeddedService)
            {
                var trainerDevice = this as ITrainerDevice;
                if (trainerDevice?.CurrentTrainerMode != null)
                {
                    trainerDevice.SetTrainerMode(trainerDevice.CurrentTrainerMode);
                }
            }

            DeviceStateChangedSubject.OnNext(this);

            DeviceService.DoDeviceConnected(this);

            return true;
        }

        /// <summary>
        /// OnLeavingConnectedState runs before observers and the service see Disconnecting, so
        /// subclass cleanup happens first.
        /// </summary>
        protected virtual bool TransitionToDisconnecting()
        {
            if (State == DeviceState.Disconnecting || State == DeviceState.Disconnected)
            {
                return false;
            }

            var previous = State;
            State = DeviceState.Disconnecting;
            MaybeNotifyOnLeavingConnectedState(previous);

            DeviceStateChangedSubject.OnNext(this);

            DeviceService.DoDeviceDisconnecting(this);

            return true;
        }

        /// <summary>
        /// Gives the Disconnecting state 0.25 seconds before the final Disconnected transition runs
        /// on the task pool.
        /// </summary>
        protected void ScheduleTransitionToDisconnected()
        {
            _deviceScheduler.GetTaskPoolScheduler().Schedule((string)null, TimeSpan.FromSeconds(0.25), (_, _) => TransitionToDisconnected());
        }

        /// <summary>
        /// The hook fires only if the previous state was Connected or Connecting. On the path
        /// Connected → Disconnecting → Disconnected, it runs once, during the first step.
        /// </summary>
        protected virtual bool TransitionToDisconnected()
        {
            if (State == DeviceState.Disconnected)
            {
                return false;
            }

            var previous = State;
            State = DeviceState.Disconnected;
            MaybeNotifyOnLeavingConnectedState(previous);

            DeviceStateChangedSubject.OnNext(this);

            DeviceService.DoDeviceDisconnected(this);

            return true;
        }

        /// <summary>
        /// After notifying, the signal strength is pushed as null so subscribers don't keep showing
        /// the last RSSI.
        /// </summary>
        protected virtual bool TransitionToInterrupted()
        {
            if (State == DeviceState.Interrupted)
            {
                return false;
            }

            var previous = State;
            State = DeviceState.Interrupted;
            MaybeNotifyOnLeavingConnectedState(previous);

            DeviceStateChangedSubject.OnNext(this);
            DeviceService.DoDeviceInterrupted(this);

            //Wipe the signal strength when interrupted in case its not wiped out from a correct response
            NotifyRssiDataReceived(null);

            return true;
        }

        /// <summary>
        /// This transition is only used for devices with child devices, like SzElite
        /// </summary>
        public void ChildFecDeviceTransitionToConnected()
        {
            // Sets State with no guard, no state-changed event and no service call.
            State = DeviceState.Connected;
        }

        /// <summary>
        /// Connecting counts as connected here, so abandoning a connection attempt also runs the
        /// hook.
        /// </summary>
        private void MaybeNotifyOnLeavingConnectedState(DeviceState previous)
        {
            if (previous == DeviceState.Connected || previous == DeviceState.Connecting)
            {
                OnLeavingConnectedState();
            }
        }

        protected virtual void OnLeavingConnectedState()
        {
        }

        /// <summary>
        /// The delayed Disconnected transition is scheduled only if Disconnecting actually
        /// happened. Calling this while already disconnecting or disconnected does nothing.
        /// </summary>
        public virtual void Disconnect()
        {
            if (TransitionToDisconnecting())
            {
                ScheduleTransitionToDisconnected();
            }
        }

        public void DeregisterController(IDeviceController deviceController)
        {
            // The registration needs the concrete DeviceController, so other IDeviceController
            // implementations are rejected with ArgumentException.
            if (!(deviceController is DeviceController controller))
            {
                throw new ArgumentException("deviceController must be of type DeviceController");
            }

            lock (_registrations)
            {
                if (!_registrations.ContainsKey(controller))
                {
                    return;
                }

                // Disposing before removal tears down the feeds and sends the controller null
                // readings.
                _registrations[controller].Dispose();
                _registrations.Remove(controller);
            }
        }

        public virtual void RegisterController(IDeviceController deviceController)
        {
            if (!(deviceController is DeviceController controller))
            {
                throw new ArgumentException("deviceController must be of type DeviceController");
            }

            lock (_registrations)
            {
                // A second registration for the same controller is ignored, which keeps the
                // existing subscriptions single.
                if (!_registrations.ContainsKey(controller))
                {
                    _registrations.Add(controller, new DeviceControllerRegistration(controller, this));
                }
            }
        }

        public void NotifyRssiDataReceived(int? value)
        {
            _signalStrengthSubject.OnNext(value);
        }

        /// <summary>
        /// One null is sent for each matching interface. A device that is both a power and a
        /// cadence device sends two null updates.
        /// </summary>
        public virtual void SendNullToTrackedSubjects(DeviceController deviceController)
        {
            if (this is IPowerDevice pd)
            {
                deviceController.SendDevicePowerUpdate(pd, null);
            }

            if (this is ICadenceDevice cd)
            {
                deviceController.SendDeviceCadenceUpdate(cd, null);
            }

            if (this is IHeartRateDevice hrd)
            {
                deviceController.SendDeviceHeartRateUpdate(hrd, null);
            }

            if (this is ISpeedDevice speedDevice)
            {
                deviceController.SendDeviceSpeedUpdate(speedDevice, null);
            }
        }

        public DeviceState State { get; private set; }

        /// <summary>
        /// ObserveOn with Scheduler.Immediate delivers each state change synchronously on the
        /// thread that raised it.
        /// </summary>
        public IObservable<IDevice> DeviceStateChanged => DeviceStateChangedSubject.ObserveOn(Scheduler.Immediate);

        public IObservable<IDeviceInformation> DeviceInformationChanged => DeviceInformationChangedSubject;
        internal ISubject<IDevice> DeviceStateChangedSubject { get; }

        internal ISubject<IDeviceInformation> DeviceInformationChangedSubject { get; }
    }
}
