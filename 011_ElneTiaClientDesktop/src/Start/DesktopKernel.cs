using System;
using System.IO;
using System.Linq;
using Ninject;
using SQLite;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Repositories;
using ElneTia.Client.Services;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.NonPortable;
using ElneTia.Repository;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Services;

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
            var database = Path.Combine(options.DataDirectory, SpecialFolder.Database.ToContainer());
            kernel.Bind<SQLiteConnection>().ToMethod(ctx =>
            {
                Directory.CreateDirectory(database);
                return new SQLiteConnection(Path.Combine(database, "ElneTia.db"));
            });
            // Every entity's repository, keyed by the entity's IEntity<TKey>; the typed ones below win.
            kernel.Bind(typeof(IRepository<>)).ToMethod(ctx =>
            {
                var entity = ctx.Request.Service.GetGenericArguments()[0];
                var key = entity.GetInterfaces().Single(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>)).GetGenericArguments()[0];
                return ctx.Kernel.Get(typeof(SQLiteRepository<,>).MakeGenericType(entity, key));
            });
            kernel.Bind<IRepository<Workout>, IWorkoutRepository>().To<WorkoutRepository>();
            kernel.Bind<IRepository<Plan>, IPlanRepository>().To<PlanRepository>();
            kernel.Bind<IRepository<PlanWorkout>, IPlanWorkoutRepository>().To<PlanWorkoutRepository>();
            kernel.Bind<IRepository<PlannedActivity>, IPlannedActivityRepository>().To<PlannedActivityRepository>();
            kernel.Bind<IRepository<CalendarRecurrence>, ICalendarRecurrenceRepository>().To<CalendarRecurrenceRepository>();
            kernel.Bind<IRepository<Team>, ITeamRepository>().To<TeamRepository>();
            kernel.Bind<IRepository<TeamWorkout>, ITeamWorkoutRepository>().To<TeamWorkoutRepository>();
            kernel.Bind<IAccountStore>().To<AccountStore>().WithConstructorArgument("dataDirectory", options.DataDirectory);
            kernel.Bind<ICryptographyService>().To<CryptographyService>().WithConstructorArgument("dataDirectory", options.DataDirectory);
            kernel.Bind<IFilePathProvider>().To<FilePathProvider>();
            kernel.Bind<IAssemblyLocator>().To<AssemblyLocator>();
            kernel.Bind<IJsonConvert>().To<NewtonsoftJsonConvert>();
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
