/*
 * Connects to a discovered device by id and wires its data streams to the console. Exec finds the
 * device, requires it to be Disconnected, sets up monitoring and then calls Connect. MonitorDevice
 * keeps one LifetimeManager per device in _subscriptions, disposing the old one before registering
 * fresh subscriptions. ReSubscribeListeners rebuilds them for every device seen so far. The
 * throttle interval, and which streams log at Debug rather than Trace, come from the shared
 * AllDevicesWatchArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{

    public class ConnectCommand : AbstractCommandDefinition
    {
        private readonly IConsoleViewUpdater _consoleController;
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        /// <summary>
        /// Throttle is read when subscriptions are built, so a new value needs
        /// ReSubscribeListeners; the per-stream flags are read inside each handler, so they apply
        /// from the next update.
        /// </summary>
        private readonly AllDevicesWatchArgs _allDevicesWatchArgs;
        /// <summary>
        /// Entries are only added or replaced here; a device stays in the map after it disconnects.
        /// </summary>
        private Dictionary<IDevice, LifetimeManager> _subscriptions = new Dictionary<IDevice, LifetimeManager>();

        public ConnectCommand( IConsoleViewUpdater consoleController,
            IDeviceDiscoveryTracking deviceDiscoveryTracking, AllDevicesWatchArgs allDevicesWatchArgs )
        {
            _consoleController = consoleController;
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _allDevicesWatchArgs = allDevicesWatchArgs;
        }

        public override string Name => "connect";

        public ConnectArgs Args { get; set; }

        public override bool Exec()
        {
            // A null or empty DeviceId skips the lookup and falls through to the not-found
            // message.
            if( !string.IsNullOrEmpty(Args.DeviceId) )
            {
                var device = _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault( d => d.Id == Args.DeviceId.ToString() );

                if( device != null )
                {
                    // Any state other than Disconnected is reported as already connected and
                    // returns false.
                    if (device.State == Client.Interfaces.DeviceState.Disconnected )
                    {
                        _consoleController.UpdateView( $"Connecting to {device.GetType().Name} with - Id: {device.Id}", ConsoleLogLevel.Debug );
                        // Monitoring is set up before Connect so the handlers are attached before
                        // the device starts connecting.
                        MonitorDevice( device );
                        device.Connect();
                        return true;
                    }
                    _consoleController.UpdateView( $"Device with Id: { Args.DeviceId} is already connected", ConsoleLogLevel.Off );
                    return false;
                }
            }

            _consoleController.UpdateView( $"Device with Id: '{Args.DeviceId}' not found", ConsoleLogLevel.Off );
            return false;
        }

        private void MonitorDevice( IDevice device )
        {
            // Disposing the previous lifetime first means that calling this twice for one device
            // leaves one set of handlers, not two.
            if (_subscriptions.TryGetValue(device, out var deviceLifetime))
            {
                // dispose of old device subscriptions
                deviceLifetime.Dispose();
            }

            deviceLifetime = new LifetimeManager();
            _subscriptions[device] = deviceLifetime;

            // Rx Throttle passes a value only after the window elapses with no newer value. With a
            // setting of 2, a sensor updating every second logs nothing until it pauses.
            TimeSpan throttle = TimeSpan.FromSeconds( _allDevicesWatchArgs.Throttle );

            if( device is IHeartRateDevice hrDevice )
            {
                // The stream's watch flag only picks the level: true logs at Debug and false at
                // Trace, and every throttled update is still sent.
                deviceLifetime.Register(
                    hrDevice.HeartRateUpdated.Throttle( throttle )
                        .Subscribe( hrUpdate => // Consume in a non generic way
                        {
                            _consoleController.UpdateView( $"Heartrate updated - Id: {hrUpdate.Device.Id}, bpm: {hrUpdate.Value}", _allDevicesWatchArgs.HeartRate ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace );
                        } ) );
            }

            // These checks are independent, so a device implementing several interfaces gets a
            // subscription for each one.
            if( device is ISpeedDevice speedDevice )
            {
                deviceLifetime.Register(
                    speedDevice.SpeedUpdated.Throttle( throttle )
                        .Subscribe( speedUpdate => // Consume in a non generic way
                        {
                            _consoleController.UpdateView( $"Speed updated - Id: {speedUpdate.Device.Id}, kph: {speedUpdate.Value}", _allDevicesWatchArgs.Speed ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace );
                        } ) );
            }

            if( device is ICadenceDevice cadenceDevice )
            {
                deviceLifetime.Register(
                    cadenceDevice.CadenceUpdated.Throttle( throttle )
                        .Subscribe( cadenceUpdate => // Consume in a non generic way
                        {
                            _consoleController.UpdateView( $"Cadence updated - Id: {cadenceUpdate.Device.Id}, rpm: {cadenceUpdate.Value}", _allDevicesWatchArgs.Cadence ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace);
                        } ) );
            }

            if( device is IPowerDevice powerDevice )
            {
                deviceLifetime.Register(
                    powerDevice.PowerUpdated.Throttle( throttle )
                        .Subscribe( powerUpdate => // Consume in a non generic way
                        {
                            _consoleController.UpdateView( $"Power updated - Id: {powerUpdate.Device.Id}, watts: {powerUpdate.Value}", _allDevicesWatchArgs.Power ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace );
                        } ) );
                // The pedal force, balance and rider position streams all log under the
                // CyclingDynamics flag rather than Power.
                deviceLifetime.Register( powerDevice.PedalForceAngle.Throttle( throttle )
                        .Subscribe( (PedalForceAngleSummary update) =>
                        {
                            // A null summary is still logged, as a separate message, rather than
                            // skipped.
                            if( update == null )
                            {
                                _consoleController.UpdateView( $"IDeviceController.PedalForceAngleUpdated for {powerDevice.Id} is null", _allDevicesWatchArgs.CyclingDynamics ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace );
                            }
                            else
                            {
                                _consoleController.UpdateView( $"IDeviceController.PedalForceAngleUpdated for {powerDevice.Id}: range: {update.StartAngleDegrees} - {update.EndAngleDegrees}, peak range: {update.StartAngleDegrees} - {update.EndPeakAngleDegrees}", _allDevicesWatchArgs.CyclingDynamics ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace );
                            }
                        } ) );
                deviceLifetime.Register( powerDevice.PedalPowerRightBalance.Throttle( throttle )
                        .Subscribe( (double? update) => // Consume in a non generic way
                        {
                            _consoleController.UpdateView( $"IDeviceController.PedalPowerRightBalance for {powerDevice.Id}: {update}", _allDevicesWatchArgs.CyclingDynamics ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace );
                        } ) );
                deviceLifetime.Register( powerDevice.RiderPosition.Throttle( throttle )
                        .Subscribe( ( RiderPosition? update) => // Consume in a non generic way
                        {
                            _consoleController.UpdateView( $"IDeviceController.RiderPositionUpdated for {powerDevice.Id}: {update}", _allDevicesWatchArgs.CyclingDynamics ? ConsoleLogLevel.Debug : ConsoleLogLevel.Trace );
                        } ) );
            }

            // Battery updates are not throttled and always log at Info; a value such as 0.8 prints
            // as 0.8 / 1.0, and null prints the unavailable message.
            deviceLifetime.Register( device.BatteryLevel.Subscribe(bl => 
            {
                if(!bl.HasValue)
                {
                    _consoleController.UpdateView( $"Battery level for id {device.Id} is currently unavailable.", ConsoleLogLevel.Info );
                    return;
                }
                _consoleController.UpdateView( $"Battery level for id {device.Id} is {bl} / 1.0", ConsoleLogLevel.Info );
            }) );

            // DistinctUntilChanged drops repeats, so readings 5, 5, 6 log twice; a change to or
            // from null also counts, and nothing here is throttled.
            deviceLifetime.Register( device.SignalStrength.DistinctUntilChanged().Subscribe( v => 
            {
                if (v.HasValue)
                {
                    _consoleController.UpdateView( $"Signal strength updated - Id: {device.Id}, signal strength: {v}", ConsoleLogLevel.Trace );
                    return;
                }
                _consoleController.UpdateView( $"Signal is currently unavailable for Id: {device.Id}", ConsoleLogLevel.Trace );
            }) );
        }

        public void ReSubscribeListeners()
        {
            // ToArray snapshots the keys so the loop does not enumerate the dictionary while
            // MonitorDevice writes to it.
            foreach( var device in _subscriptions.Keys.Distinct().ToArray() )
            {
                MonitorDevice(device);
            }
        }

        public override string ToStringFull()
        {
            return $"{Name} {Args}";
        }
    }
    
}
