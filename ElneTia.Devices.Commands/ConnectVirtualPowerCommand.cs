/*
 * Command object for the connectVirtualPower wrapper; Exec writes an enabling message at Debug
 * level and reports success.
 */
using System;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class ConnectVirtualPowerCommand : AbstractCommandDefinition
    {
        private readonly IConsoleViewUpdater _consoleController;
        private readonly IDeviceService _deviceService;
        private IDisposable? _powerDeviceDisposable;

        public ConnectVirtualPowerCommand( IConsoleViewUpdater consoleController, IDeviceService deviceService)
        {
            _consoleController = consoleController;
            _deviceService = deviceService;
        }

        public override string Name => "connectVirtualPower";

        public override string ToStringFull()
        {
            // Name is a constant here, so the empty-string fallback only matters if a subclass
            // overrides Name to return null.
            return Name ?? "";
        }

        public override bool Exec()
        {
            _consoleController.UpdateView($"Enabling virtual power", ConsoleLogLevel.Debug );

            // Always returns true, so the wrapper's Command failed exception is never raised by
            // this command.
            return true;
        }
    }
}
