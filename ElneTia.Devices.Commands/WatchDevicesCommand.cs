/*
 * Stores the parsed watch options in the shared all-devices argument holder and then has the
 * connect command re-subscribe its listeners; Exec always reports success.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class WatchDevicesCommand : AbstractCommandDefinition
    {
        private readonly AllDevicesWatchArgs _allDevicesWatchArgs;
        private readonly ConnectCommand _connectCommand;

        public WatchDevicesCommand(AllDevicesWatchArgs allDevicesWatchArgs, ConnectCommand connectCommand)
        {
            _allDevicesWatchArgs = allDevicesWatchArgs;
            _connectCommand = connectCommand;
        }

        public override string Name => "watchDevices";

        public WatchArgs Args { get; set; }

        public override bool Exec()
        {
            // Set runs before ReSubscribeListeners; swapping them would re-subscribe before the
            // new options are stored.
            _allDevicesWatchArgs.Set(Args);
            _connectCommand.ReSubscribeListeners();

            return true;
        }

        public override string ToStringFull() => $"{Name} {Args}";
    }
}
