using System;
using Ninject;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Ninject;
using ElneTia.Embedded;
using ElneTia.Embedded.Windows;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// The desktop client's composition root: the one place that lists its bindings, one method per
    /// area, and the start-up hooks run once they are all in place.
    /// </summary>
    public static class DesktopKernel
    {
        public static IKernel Create(DesktopCommandLineArgs options)
        {
            // Bindings default to kernel scope (one instance per kernel), as in the device service;
            // view models and commands are bound transient in BindCore.
            var kernel = new StandardKernel(new NinjectSettings
            {
                DefaultScopeCallback = ctx => ctx.Kernel,
                AllowNullInjection = true,
            });
            kernel.Bind<DesktopCommandLineArgs>().ToConstant(options);
            BindCore(kernel, options);
            BindLocalData(kernel, options);
            BindServer(kernel, options);
            BindSync(kernel, options);
            BindRiding(kernel, options);
            BindDevices(kernel, options);
            BindHost(kernel, options);
            return kernel;
        }

        /// <summary>
        /// Accessor, bus, files, logging, unit of work, adapters, persistors, view models,
        /// navigation and presentation.
        /// </summary>
        private static void BindCore(IKernel kernel, DesktopCommandLineArgs options)
        {
            kernel.Bind<IAccessor>().ToMethod(ctx => new Accessor(
                type => ctx.Kernel.Get(type),
                type => ctx.Kernel.CanResolve(type),
                type => ctx.Kernel.GetAll(type)));
        }

        /// <summary>
        /// SQLite repositories, saved account, file paths, workout-file cipher.
        /// </summary>
        private static void BindLocalData(IKernel kernel, DesktopCommandLineArgs options)
        {
        }

        /// <summary>
        /// HTTP clients and network state.
        /// </summary>
        private static void BindServer(IKernel kernel, DesktopCommandLineArgs options)
        {
        }

        /// <summary>
        /// Synchronization, model caches and the services of the calendar, workouts and plans.
        /// </summary>
        private static void BindSync(IKernel kernel, DesktopCommandLineArgs options)
        {
        }

        /// <summary>
        /// Workout player, its factory and the ride service.
        /// </summary>
        private static void BindRiding(IKernel kernel, DesktopCommandLineArgs options)
        {
        }

        /// <summary>
        /// The device layer in process, calibration handlers, trainer settings.
        /// </summary>
        private static void BindDevices(IKernel kernel, DesktopCommandLineArgs options)
        {
            // Bound here: the device layer's Bluetooth check reads the OS while it is set up.
            kernel.Bind<ISystemInfoProvider>().To<DesktopSystemInfoProvider>();
            kernel.Bind<DevicePersistence>().ToSelf();
            kernel.Bind<IDevicePersistence>().ToMethod(ctx => ctx.Kernel.Get<DevicePersistence>());
            kernel.Bind<IAntDeviceIdentityChangedListener>().ToMethod(ctx => ctx.Kernel.Get<DevicePersistence>());
            kernel.Bind<IDeviceAutoconnector>().To<DeviceAutoconnector>();
            kernel.Bind<ITrainerService>().To<TrainerService>();
            kernel.Bind<ITrainerModeManager>().To<TrainerModeManager>();
            kernel.Bind<IDeviceServiceStateHandler>().To<ZeroCalibrationHandler>();
            kernel.Bind<IDeviceServiceStateHandler>().To<SpindownCalibrationHandler>();
            kernel.Bind<IDeviceServiceStateHandler>().To<InrideSpindownCalibrationHandler>();
            kernel.Bind<IDeviceStartupService>().To<DeviceStartupServiceDesktop>();
            kernel.Bind<DeviceConnectedService>().ToSelf();
            // The device service's device layer in normal mode, with the real DeviceController.
            WebSocketKernel.SetupDevices(kernel, new CommandLineArgs(new string[0]), new ElneTiaDevicesModule());
        }

        /// <summary>
        /// Services that the WPF shell gave: browser, sounds, keyboard, window, app launcher,
        /// device and system info, crash reporting, update.
        /// </summary>
        private static void BindHost(IKernel kernel, DesktopCommandLineArgs options)
        {
            kernel.Bind<IUrlService>().To<DesktopUrlService>();
            kernel.Bind<IAppLauncher>().To<DesktopAppLauncher>();
            // GetBehavior<ICloseableBehavior>(region) of the presentation engine takes it from here.
            kernel.Bind<Func<string, ICloseableBehavior>>().ToMethod(ctx =>
                region => new CloseableBehavior(ctx.Kernel.Get<IPresentationEngine>(), region));
            kernel.Bind<IClientDeviceInfoTracker>().To<DesktopClientDeviceInfoTracker>();
            kernel.Bind<IReportingService>().To<DesktopRaygunReportingService>();
            kernel.Bind<IElectronInstallerService>().To<ElectronInstallerService>();
            kernel.Bind<IElectronMigrationService>().To<ElectronMigrationService>();
            kernel.Bind<IAppUpdateService>().To<AppUpdateService>()
                .WithConstructorArgument("updateFolderUrl", options.UpdateFolderUrl);
        }

        /// <summary>
        /// Runs the start-up hooks in the order the code needs them and shows the first screen.
        /// </summary>
        public static void Start(IKernel kernel)
        {
        }
    }
}
