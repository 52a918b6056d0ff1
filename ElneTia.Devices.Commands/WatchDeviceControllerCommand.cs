/*
 * Mirrors a device controller's event streams to the console view. Exec purges the lifetime
 * manager and then registers each new subscription with it. There is one subscription for device
 * registration changes, observed on the main-thread scheduler, and seven throttled metric streams.
 * A metric is logged at Info when its flag in Args is set and at Trace otherwise, so unselected
 * metrics still reach the view at the lower level. Args must be assigned before Exec, because the
 * throttle window and the levels come from it.
 */
using System;
using System.Reactive.Linq;
using Mono.Options;
using ReactiveUI;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Commands.Interfaces;
using ElneTia.Extensions;

namespace ElneTia.Devices.Commands
{
    public class WatchDeviceControllerCommand : AbstractCommandDefinition
    {
        private readonly IConsoleViewUpdater _consoleController;
        private readonly IDeviceController _deviceController;
        /// <summary>
        /// Owns the subscriptions made by Exec; no other member of this class purges it.
        /// </summary>
        private readonly LifetimeManager _lifetimeManager;


        public WatchDeviceControllerCommand(IConsoleViewUpdater consoleController, IDeviceController deviceController)
        {
            _consoleController = consoleController;
            _deviceController = deviceController;
            _lifetimeManager = new LifetimeManager();
        }

        public override string Name => "watchDeviceController";

        /// <summary>
        /// Read when Exec computes the throttle window and again inside each callback, so changing
        /// a flag after Exec changes the level of later messages. A null Args makes Exec throw at
        /// the throttle line, after the registration subscription has already been made.
        /// </summary>
        public WatchArgs Args { get; set; }

        public override bool Exec()
        {
            // Called before any subscription is registered, so whatever the manager holds from an
            // earlier Exec is handled first.
            _lifetimeManager.Purge();

            // Registration changes are not throttled, so every register or deregister event is
            // reported.
            _deviceController
                .DeviceRegistrationChanged
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(tuple =>
                {
                    // Item3 chooses the wording: true reports a registration and false a
                    // deregistration, both at Info.
                    if (tuple.Item3)
                    {
                        _consoleController.UpdateView(
                            $"IDeviceController.DeviceRegistered: {tuple.Item2.Id} - {tuple.Item2.FriendlyId}",
                            ConsoleLogLevel.Info);
                    }
                    else
                    {
                        _consoleController.UpdateView(
                            $"IDeviceController.DeviceDeregistered: {tuple.Item2.Id} - {tuple.Item2.FriendlyId}",
                            ConsoleLogLevel.Info);
                    }
                })
                .RegisterWith(_lifetimeManager);


            // Rx Throttle emits only after the source has been quiet for this window: with
            // Throttle 2 and updates every second, nothing appears until a 2-second gap, and then
            // only the last value.
            var throttle = TimeSpan.FromSeconds(Args.Throttle);

            // Unlike the registration stream, these callbacks are not observed on the main-thread
            // scheduler. A null Device leaves the Id and FriendlyId slots empty instead of
            // throwing.
            _deviceController.CadenceUpdated
                .Throttle(throttle)
                .Subscribe(update => _consoleController.UpdateView(
                    $"IDeviceController.CadenceUpdated for {update.Device?.Id} {update.Device?.FriendlyId}: {update.Value}",
                    Args.Cadence ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace)).RegisterWith(_lifetimeManager);


            _deviceController.SpeedUpdated
                .Throttle(throttle)
                .Subscribe(update => _consoleController.UpdateView(
                    $"IDeviceController.SpeedUpdated for {update.Device?.Id} {update.Device?.FriendlyId}: {update.Value}",
                    Args.Speed ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace)).RegisterWith(_lifetimeManager);

            _deviceController.HeartRateUpdated
                .Throttle(throttle)
                .Subscribe(update => _consoleController.UpdateView(
                    $"IDeviceController.HeartRateUpdated for {update.Device?.Id} {update.Device?.FriendlyId}: {update.Value}",
                    Args.HeartRate ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace)).RegisterWith(_lifetimeManager);

            _deviceController.PowerUpdated
                .Throttle(throttle)
                .Subscribe(update => _consoleController.UpdateView(
                    $"IDeviceController.PowerUpdated for {update.Device?.Id} {update.Device?.FriendlyId}: {update.Value}",
                    Args.Power ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace)).RegisterWith(_lifetimeManager);

            // Pedal force angle, right pedal balance and rider position all take their level from
            // the CyclingDynamics flag.
            _deviceController.PedalForceAngleUpdated
                .Throttle(throttle)
                .Subscribe(update =>
                {
                    // A null angle value gets its own message, so the angle properties are never
                    // read from null.
                    if (update.Value == null)
                    {
                        _consoleController.UpdateView(
                            $"IDeviceController.PedalForceAngleUpdated for {update.Device?.Id} {update.Device?.FriendlyId} is null.",
                            Args.CyclingDynamics ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace);
                    }
                    else
                    {
                        _consoleController.UpdateView(
                            $"IDeviceController.PedalForceAngleUpdated for {update.Device?.Id} {update.Device?.FriendlyId}: range: {update.Value.StartAngleDegrees} - {update.Value.EndAngleDegrees}, peak range: {update.Value.StartAngleDegrees} - {update.Value.EndPeakAngleDegrees}",
                            Args.CyclingDynamics ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace);
                    }
                }
                ).RegisterWith(_lifetimeManager);

            _deviceController.PedalPowerRightBalanceUpdated
                .Throttle(throttle)
                .Subscribe(update => _consoleController.UpdateView(
                    $"IDeviceController.PedalPowerRightBalanceUpdated for {update.Device?.Id} {update.Device?.FriendlyId}: {update.Value}",
                    Args.CyclingDynamics ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace)).RegisterWith(
                    _lifetimeManager);

            _deviceController.RiderPositionUpdated
                .Throttle(throttle)
                .Subscribe(update => _consoleController.UpdateView(
                    $"IDeviceController.RiderPositionUpdated for {update.Device?.Id} {update.Device?.FriendlyId}: {update.Value}",
                    Args.CyclingDynamics ? ConsoleLogLevel.Info : ConsoleLogLevel.Trace)).RegisterWith(_lifetimeManager);
                    
            // Returns true once the subscriptions are in place; reporting continues through them
            // after Exec returns.
            return true;
        }

        /// <summary>
        /// Appends Args' string form to the name; a null Args leaves only the name and a trailing
        /// space.
        /// </summary>
        public override string ToStringFull() => $"{Name} {Args}";
    }
}
