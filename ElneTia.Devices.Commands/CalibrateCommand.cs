/*
 * Looks up a discovered device by id and checks that it supports calibration. If so, it subscribes
 * console logging to the device's calibration result streams and then starts calibration. Exec
 * returns as soon as calibration has been requested. Outcomes arrive later through the observables
 * and are written by HandleCalibrationResponse and the inline handlers. FEC devices also report
 * spindown speed progress.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Commands.Interfaces;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Commands
{

    public class CalibrateCommand : AbstractCommandDefinition
    {
        private readonly IConsoleViewUpdater _consoleController;
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private IDevice? _targetDevice;

        public CalibrateCommand( IConsoleViewUpdater consoleViewUpdater,
            IDeviceDiscoveryTracking deviceDiscoveryTracking )
        {
            _consoleController = consoleViewUpdater;
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public override string Name => "calibrate";

        public CalibrateArgs Args { get; set; }

        public override bool Exec()
        {
            // Matches the first discovered device whose Id equals the given id exactly; no match
            // leaves null, which fails the type test below.
            _targetDevice = _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault( d => d.Id == Args.DeviceId.ToString() );

            if( !(_targetDevice is ICalibratable device) )
            {
                _consoleController.UpdateView( $"Cannot calibrate device with Id {Args.DeviceId}", ConsoleLogLevel.Off );
                return false;
            }

            // Take(1) limits each of these handlers to the first value of its stream, after which
            // that subscription ends.
            device.CalibrationCompleted.Take(1).Subscribe(HandleCalibrationResponse);
            device.CalibrationFailure.Take(1).Subscribe(HandleCalibrationResponse);

            if( device is FecDevice fec)
            {
                fec.CalibrateReadySpeedChanged.Take(1).Subscribe(x =>
                {
                    _consoleController.UpdateView($"FEC Spindown Calibration Progress Speed: {x}", ConsoleLogLevel.Debug);
                });
            }

            device.CalibrationCompleted.Take(1).Subscribe( result =>
            {
                _consoleController.UpdateView( "Calibration completed: " + result.ToString(), ConsoleLogLevel.Debug );
            } );

            // Without Take(1), this handler logs every failure the device reports for as long as
            // the stream stays open.
            device.CalibrationFailure.Subscribe( x =>
            {
                _consoleController.UpdateView( "Calibration Status: Failure", ConsoleLogLevel.Debug );
            } );

            // All subscriptions are attached before the request is made, so the handlers are in
            // place when calibration starts.
            device.Calibrate();

            return true;
        }

        /// <summary>
        /// Only FEC and ZeroCalibrationResult results produce output; any other ICalibrationResult
        /// is ignored.
        /// </summary>
        private void HandleCalibrationResponse( ICalibrationResult x )
        {
            if(x is IFecCalibrationResult fecResult)
            {
                _consoleController.UpdateView( $"FEC Spindown Calibration Status: {fecResult.Status} Offset: {fecResult.Offset}", ConsoleLogLevel.Debug );
            } else if(x is ZeroCalibrationResult zeroResult)
            {
                _consoleController.UpdateView(
                    $"Calibration Status: {zeroResult.Status}, Offset: {zeroResult.Offset}, AutozeroStatus: {zeroResult.AutoZeroStatus}, Updated: {x.Updated}",
                    ConsoleLogLevel.Debug );
            }
        }

        public override string ToStringFull()
        {
            return $"{Name} {Args}";
        }
    }
}
