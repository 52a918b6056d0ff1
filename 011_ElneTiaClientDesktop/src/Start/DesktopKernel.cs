using System;
using Ninject;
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
            kernel.Bind<Client.Services.RideService>().ToSelf();
            kernel.Bind<Client.Interfaces.IRideService>().ToMethod(ctx => ctx.Kernel.Get<Client.Services.RideService>());
            kernel.Bind<Client.Interfaces.IWorkoutPlayerFactory>().To<Client.Player.WorkoutPlayerFactory>();
            // The ride models that take a player factory are built with one by their navigations;
            // resolved on its own it gives the player of the ride in progress.
            kernel.Bind<Func<Client.Interfaces.IWorkoutPlayer>>().ToMethod(ctx => () => ctx.Kernel.Get<Client.Services.RideService>().Current);
            // The sync listener is both a ride listener and a completing listener, one instance.
            kernel.Bind<Client.Listeners.SyncRideLifecycleListener>().ToSelf();
            kernel.Bind<Client.Interfaces.IRideServiceListener>().ToMethod(ctx => ctx.Kernel.Get<Client.Listeners.SyncRideLifecycleListener>());
            kernel.Bind<Client.Interfaces.IRideServiceListener>().To<Client.Listeners.RideServiceSoundListener>();
            kernel.Bind<Client.Interfaces.IWorkoutCompletingListener>().ToMethod(ctx => ctx.Kernel.Get<Client.Listeners.SyncRideLifecycleListener>());
            kernel.Bind<Client.Interfaces.IWorkoutCompletingListener>().To<Client.Listeners.MemberRecommendationsWorkoutCompletingListener>();
            kernel.Bind<Client.Interfaces.IWorkoutCompletingListener>().To<Client.Listeners.UploadLogsOnWorkoutCompletingListener>();
            kernel.Bind<Client.Interfaces.IFtpTestResultCalculator>().To<Client.Services.FtpTestResultCalculator>();
            kernel.Bind<Client.Interfaces.ISoundService>().To<SoundServiceStandIn>();
            kernel.Bind<IKeyboardShortcutHandler>().To<KeyboardShortcutHandler>();
        }

        /// <summary>
        /// The device layer in process, calibration handlers, trainer settings.
        /// </summary>
        private static void BindDevices(IKernel kernel, DesktopCommandLineArgs options)
        {
        }

        /// <summary>
        /// Services that the WPF shell gave: browser, sounds, keyboard, window, app launcher,
        /// device and system info, crash reporting, update.
        /// </summary>
        private static void BindHost(IKernel kernel, DesktopCommandLineArgs options)
        {
        }

        /// <summary>
        /// Runs the start-up hooks in the order the code needs them and shows the first screen.
        /// </summary>
        public static void Start(IKernel kernel)
        {
        }
    }
}
