/*
 * Registers every device command with the Ninject kernel so that commands can be found as a group
 * or built one at a time. Each command gets three bindings: an IDeviceCommand binding, a
 * self-binding for its matching *Command type, and a Func<T> factory from BindFactoryFor. The
 * factory resolves through the kernel, so it respects that type's scope. Connect and virtual-power
 * commands, plus the shared watch arguments, are singletons, and the rest are transient.
 */
using Ninject;
using Ninject.Modules;
using System;
using System.Collections.Generic;
using ElneTia.Device.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class CommandsModule : NinjectModule
    {
        public override void Load()
        {
            // Each call of this Func runs GetAll again, so commands are built when it is invoked,
            // not when it is injected, and transient ones are new on every call.
            Kernel.Bind<Func<IEnumerable<IDeviceCommand>>>().ToMethod(ctx => () => ctx.Kernel.GetAll<IDeviceCommand>());

            // Every command is added as one more IDeviceCommand binding, so only enumeration such
            // as GetAll suits this service, since more than one binding exists for it.
            Kernel.Bind<IDeviceCommand>().To<Calibrate>();
            Kernel.Bind<CalibrateCommand>().ToSelf();
            BindFactoryFor<CalibrateCommand>();

            Kernel.Bind<IDeviceCommand>().To<Connect>();
            // In singleton scope, every call to Func<ConnectCommand> returns the same instance,
            // unlike the transient commands.
            Kernel.Bind<ConnectCommand>().ToSelf().InSingletonScope();
            BindFactoryFor<ConnectCommand>();

            Kernel.Bind<IDeviceCommand>().To<ConnectVirtualPower>();
            Kernel.Bind<ConnectVirtualPowerCommand>().ToSelf().InSingletonScope();
            BindFactoryFor<ConnectVirtualPowerCommand>();

            Kernel.Bind<IDeviceCommand>().To<Disconnect>();
            Kernel.Bind<DisconnectCommand>().ToSelf();
            BindFactoryFor<DisconnectCommand>();

            Kernel.Bind<IDeviceCommand>().To<LogLevel>();
            Kernel.Bind<LogLevelCommand>().ToSelf();
            BindFactoryFor<LogLevelCommand>();

            Kernel.Bind<IDeviceCommand>().To<Scan>();
            Kernel.Bind<ScanCommand>().ToSelf();
            BindFactoryFor<ScanCommand>();

            Kernel.Bind<IDeviceCommand>().To<SetAntNetwork>();
            Kernel.Bind<SetAntNetworkCommand>().ToSelf();
            BindFactoryFor<SetAntNetworkCommand>();

            Kernel.Bind<IDeviceCommand>().To<SetErgMode>();
            Kernel.Bind<SetErgModeCommand>().ToSelf();
            BindFactoryFor<SetErgModeCommand>();

            Kernel.Bind<IDeviceCommand>().To<SetResistanceMode>();
            Kernel.Bind<SetResistanceModeCommand>().ToSelf();
            BindFactoryFor<SetResistanceModeCommand>();

            Kernel.Bind<IDeviceCommand>().To<SetStandardMode>();
            Kernel.Bind<SetStandardModeCommand>().ToSelf();
            BindFactoryFor<SetStandardModeCommand>();

            Kernel.Bind<IDeviceCommand>().To<Version>();
            Kernel.Bind<VersionCommand>().ToSelf();
            BindFactoryFor<VersionCommand>();

            Kernel.Bind<IDeviceCommand>().To<WatchDeviceController>();
            Kernel.Bind<WatchDeviceControllerCommand>().ToSelf();
            BindFactoryFor<WatchDeviceControllerCommand>();

            Kernel.Bind<IDeviceCommand>().To<WatchDevices>();
            Kernel.Bind<WatchDevicesCommand>().ToSelf();
            BindFactoryFor<WatchDevicesCommand>();

            // A single AllDevicesWatchArgs instance is shared by every consumer that resolves it.
            Kernel.Bind<AllDevicesWatchArgs>().ToSelf().InSingletonScope();
        }

        /// <summary>
        /// Builds a Func&lt;T&gt; that calls Kernel.Get&lt;T&gt; on each invocation, so T is
        /// resolved late and follows whatever scope T was bound with.
        /// </summary>
        private void BindFactoryFor<T>()
        {
            Kernel.Bind<Func<T>>().ToMethod(ctxt => () => ctxt.Kernel.Get<T>());
        }

    }
}
