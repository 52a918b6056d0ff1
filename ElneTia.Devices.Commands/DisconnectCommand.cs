/*
 * Finds a discovered device by id and disconnects it if it is in any state other than
 * Disconnected. It returns false with a console message when the device is unknown or already
 * disconnected.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class DisconnectCommand : AbstractCommandDefinition
    {
        private readonly IConsoleViewUpdater _consoleController;
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private IDisposable? _deviceDisconnectedObservable;
        private IDevice? _targetDevice;

        public DisconnectCommand( IConsoleViewUpdater consoleController, 
            IDeviceDiscoveryTracking deviceDiscoveryTracking )
        {
            _consoleController = consoleController;
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public override string Name => "disconnect";

        /// <summary>
        /// Reuses ConnectArgs, so only DeviceId is available.
        /// </summary>
        public ConnectArgs Args { get; set; }

        public override bool Exec()
        {
            // The first exact Id match is kept in _targetDevice; no match leaves it null.
            _targetDevice = _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault( d => d.Id == Args.DeviceId.ToString() );

            // Both conditions must hold to disconnect; otherwise the checks below choose which
            // message explains the false result.
            if( _targetDevice != null && _targetDevice.State != Client.Interfaces.DeviceState.Disconnected )
            {
                _consoleController.UpdateView($"Disconnecting from {_targetDevice.GetType().Name} with - Id: {_targetDevice.Id}", ConsoleLogLevel.Debug );
                _targetDevice.Disconnect();
                return true;
            }
            // Exactly one of these branches runs, since reaching here means the device is null or
            // already Disconnected.
            if (_targetDevice == null)
            {
                _consoleController.UpdateView( $"Device with Id: {Args.DeviceId} not found", ConsoleLogLevel.Off );
            } else if( _targetDevice.State == Client.Interfaces.DeviceState.Disconnected )
            {
                _consoleController.UpdateView( $"Device with Id: {Args.DeviceId} is not connected", ConsoleLogLevel.Off );
            } 
            return false;
        }

        public override string ToStringFull()
        {
            return $"{Name} {Args}";
        }
    }
}
