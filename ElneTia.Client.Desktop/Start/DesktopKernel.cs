using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reactive.Linq;
using Ninject;
using Ninject.Activation;
using Ninject.Components;
using Ninject.Infrastructure;
using Ninject.Parameters;
using Ninject.Planning.Bindings;
using Ninject.Planning.Bindings.Resolvers;
using ReactiveUI;
using ElneTia.Adapter;
using ElneTia.Client.Calendar;
using ElneTia.Client.Commands;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Domain;
using ElneTia.Client.Domain.Factory;
using ElneTia.Client.Desktop.EventHandlers;
using ElneTia.Client.EventHandlers;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Listeners;
using ElneTia.Client.OneOffScripts;
using ElneTia.Client.Player;
using ElneTia.Client.Queries;
using ElneTia.Client.Repositories;
using ElneTia.Client.Services;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Ninject;
using ElneTia.Embedded;
using ElneTia.Embedded.Windows;
using ElneTia.Extensions;
using ElneTia.FilePersistor;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Interfaces.Repository.EventHandler;
using ElneTia.NonPortable;
using ElneTia.Repository;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Services;
using ElneTia.UnitOfWork;
using SQLite;
using IMessageBus = ElneTia.Client.Interfaces.IMessageBus;
using MessageBus = ElneTia.Client.Services.MessageBus;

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
            // classes with no binding are too, but view models and commands (see the resolver below).
            var kernel = new StandardKernel(new NinjectSettings
            {
                DefaultScopeCallback = ctx => ctx.Kernel,
                AllowNullInjection = true,
            });
            kernel.Components.Remove<IMissingBindingResolver, SelfBindingResolver>();
            kernel.Components.Add<IMissingBindingResolver, KernelScopedSelfBindingResolver>();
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
                type => ctx.Kernel.CanResolve(ctx.Kernel.CreateRequest(type, null, new IParameter[0], false, true)),
                type => ctx.Kernel.GetAll(type)));
            Share(kernel, typeof(DispatcherService), typeof(IDispatcherService), typeof(ISchedulerProvider));
            kernel.Bind<IMessageBus>().To<MessageBus>();
            kernel.Bind<IFileStore>().To<FileStore>();
            // The logger writes nothing before it has a file.
            kernel.Bind<FileLogger>().ToSelf().OnActivation((ctx, logger) => logger.Initialize(ctx.Kernel.Get<ISystemInfoProvider>()));
            Share(kernel, typeof(FileLogger), typeof(IFileLogger), typeof(ILogFileManager));
            kernel.Bind<IProfiler>().To<NullProfiler>();
            kernel.Bind<IChangeList>().To<ChangeList>().InTransientScope();
            kernel.Bind<IUnitOfWork>().To<UnitOfWork.UnitOfWork>();
            kernel.Bind<IMasterAdapter>().To<MasterAdapter>();
            kernel.Bind<IMasterPersistor>().To<MasterFilePersistor>();
            kernel.Bind<ICommitEventHandler>().To<EntitiesPersistedEventHandler>();
            kernel.Bind(typeof(IRepositoryEventHandler<>)).To(typeof(EntityPersistedEventHandler<>));
            kernel.Bind<IRepositoryEventHandler<Workout>>().To<WorkoutDeletedEventHandler>();
            kernel.Bind<IRepositoryEventHandler<WorkoutRecord>>().To<WorkoutRecordDeletedEventHandler>();
            // Entities keyed by a string get a new comb GUID as their id.
            kernel.Bind(typeof(IFactory<>)).ToMethod(ctx =>
            {
                var entity = ctx.Request.Service.GetGenericArguments()[0];
                var factory = typeof(IEntity<string>).IsAssignableFrom(entity) ? typeof(CombGuidDomainFactory<>) : typeof(DomainFactory<>);
                return Activator.CreateInstance(factory.MakeGenericType(entity));
            });
            kernel.Bind<IOneOffScript>().To<RenameOutdoorRideImageFilesToNewFormat>();
            kernel.Bind<IActionTracker>().To<ActionTracker>();
            kernel.Bind<IFakeIntervalService>().To<FakeIntervalService>();
            kernel.Bind<INavigationEngine>().To<NavigationEngine>();
            kernel.Bind<IPresentationEngine>().To<PresentationEngine>();

            // client services
            kernel.Bind<IMemberService>().To<MemberService>();
            kernel.Bind<IMemberPersistenceService>().To<MemberPersistenceService>();
            kernel.Bind<IWorkoutRecordService>().To<WorkoutRecordService>();
            kernel.Bind<IWorkoutEncryptionService>().To<WorkoutEncryptionService>();
            kernel.Bind<IWorkoutFileReaderFactory>().To<WorkoutFileReaderFactory>();
            kernel.Bind<IWorkoutFileReader>().To<WorkoutFileReaderFactory.ClientWorkoutFileReader>().InTransientScope();
            kernel.Bind<IWorkoutFileService>().To<WorkoutFileService>();
            Share(kernel, typeof(WorkoutRecordFileService), typeof(IWorkoutRecordFileService), typeof(IWorkoutRecordFileReader), typeof(IWorkoutRecorderFactory));
            kernel.Bind<IVirtualPowerConnector>().To<VirtualPowerConnector>();
            kernel.Bind<IVirtualPowerDiscovery>().To<VirtualPowerDiscovery>();
            kernel.Bind<IFtpTestResultCalculator>().To<FtpTestResultCalculator>();
            kernel.Bind<IEmbeddedResourceService>().To<EmbeddedResourceService>();
            kernel.Bind<IAppDataInitializationService>().To<AppDataInitializationNoOpService>();

            // desktop services and model caches
            kernel.Bind<IFtpRecommendationService>().To<DesktopFtpRecommendationService>();
            kernel.Bind<ICalendarOnboardingService>().To<DesktopCalendarOnboardingService>();
            kernel.Bind<ICalendarOnboardingPopupService>().To<DesktopCalendarOnboardingPopupService>();
            kernel.Bind<IPhysicalDeviceModelFactory>().To<PhysicalDeviceModelFactory>();
            kernel.Bind<IDeviceModelService>().To<DeviceModelService>();
            kernel.Bind<IMemberModelService>().To<MemberModelService>();
            kernel.Bind<IMemberWorkoutModelService>().To<MemberMemberWorkoutModelService>();
            kernel.Bind<IPlanService>().To<PlanService>();
            kernel.Bind<IWorkoutRecordModelService>().To<WorkoutRecordModelService>();
            kernel.Bind<IBatteryService>().To<BatteryService>();
            Share(kernel, typeof(RideModelCache), typeof(IRideModelCache));
            foreach (var cache in Types.Where(t => Derives(t, typeof(ModelCache<>))))
            {
                Share(kernel, cache, cache.GetInterfaces().Where(i => i.IsGenericType && i.Namespace == typeof(IModelCache<>).Namespace).ToArray());
            }

            // Adapters and persistors, looked up by their closed generic interface.
            foreach (var family in new[] {typeof(IAdapter<,>), typeof(ISyncAdapter<,>), typeof(IFilePersistor<>)})
            {
                foreach (var type in Types)
                {
                    Share(kernel, type, type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == family).ToArray());
                }
            }

            // The shell is the one window; other view models are made anew each time.
            Share(kernel, typeof(ShellViewModel), typeof(ShellViewModel).GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IPresentModel<>)).ToArray());
            kernel.Bind<CalendarViewModel>().To<WindowsCalendarViewModel>().InTransientScope();
            kernel.Bind<Func<WorkoutRecordIndividualSyncCommand>>().ToMethod(ctx => () => ctx.Kernel.Get<WorkoutRecordIndividualSyncCommand>());
            kernel.Bind<Func<WorkoutRecordGetLatestCommand>>().ToMethod(ctx => () => ctx.Kernel.Get<WorkoutRecordGetLatestCommand>());
            kernel.Bind<Func<WorkoutRecordDeleteOnServerOnlyCommand>>().ToMethod(ctx => () => ctx.Kernel.Get<WorkoutRecordDeleteOnServerOnlyCommand>());

            // Navigation modules: one each, found by the view model type they serve and by their own interfaces.
            foreach (var module in Types.Where(t => Derives(t, typeof(NavigationModule<>))))
            {
                Share(kernel, module, module.GetInterfaces().Where(i => i.Namespace == typeof(IPlanNavigation).Namespace || i.IsGenericType && i.GetGenericTypeDefinition() == typeof(INavigationModule<>)).ToArray());
            }
            kernel.Bind(typeof(IWorkoutsTabNavigation<>)).To(typeof(WorkoutsTabNavigation<>));
        }

        /// <summary>
        /// Classes of the client that a binding may name.
        /// </summary>
        private static readonly Type[] Types = typeof(BaseViewModel).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition).ToArray();

        /// <summary>
        /// Classes asked for by their own type without a binding are made once per kernel, as the
        /// bound services are (Ninject's own self-binding makes a new one each time); view models
        /// and commands are made anew each time.
        /// </summary>
        private class KernelScopedSelfBindingResolver : NinjectComponent, IMissingBindingResolver
        {
            private readonly SelfBindingResolver _resolver = new SelfBindingResolver();

            public IEnumerable<IBinding> Resolve(Multimap<Type, IBinding> bindings, IRequest request)
            {
                var resolved = _resolver.Resolve(bindings, request).ToList();
                var transient = typeof(BaseViewModel).IsAssignableFrom(request.Service) || typeof(Command).IsAssignableFrom(request.Service);
                resolved.ForEach(binding => binding.ScopeCallback = transient ? StandardScopeCallbacks.Transient : StandardScopeCallbacks.Singleton);
                return resolved;
            }
        }

        private static bool Derives(Type type, Type genericBase)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == genericBase)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Binds the class once and each service to that one instance.
        /// </summary>
        private static void Share(IKernel kernel, Type type, params Type[] services)
        {
            if (services.Length == 0)
            {
                return;
            }
            if (!kernel.GetBindings(type).Any())
            {
                kernel.Bind(type).ToSelf();
            }
            foreach (var service in services)
            {
                kernel.Bind(service).ToMethod(ctx => ctx.Kernel.Get(type));
            }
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
            kernel.Bind<IHttpClient>().ToMethod(_ => new ApiHttpClient(options.ApiBaseUrl));
            kernel.Bind<IHttpGetClient>().To<HttpGetClient>();
            kernel.Bind<INetworkConnectivityService>().To<NetworkConnectivityService>();
        }

        /// <summary>
        /// Synchronization, model caches and the services of the calendar, workouts and plans.
        /// </summary>
        private static void BindSync(IKernel kernel, DesktopCommandLineArgs options)
        {
            kernel.Bind<ISynchronizationService>().To<SynchronizationService>();
            kernel.Bind<IRideDownloadService>().To<RideDownloadService>();
            kernel.Bind<ICalendarDataSource>().To<EagerCalendarDataSource>();
            kernel.Bind<IVideoPublishers>().To<VideoPublishers>();
            kernel.Bind<IGetWorkoutVariantsByIdQuery>().To<GetWorkoutVariantsByIdQuery>();
            kernel.Bind<ITextService>().To<HtmlStripperService>();
            kernel.Bind<IImageSizeService>().To<ImageSizeService>();
            kernel.Bind<IChartImageService>().To<ChartImageService>();
            kernel.Bind<IActivityTypeIconProvider>().To<ActivityTypeIconProvider>();
            kernel.Bind<IReleaseNotesService>().To<ReleaseNotesService>();
        }

        /// <summary>
        /// Workout player, its factory and the ride service.
        /// </summary>
        private static void BindRiding(IKernel kernel, DesktopCommandLineArgs options)
        {
            Share(kernel, typeof(RideService), typeof(IRideService));
            kernel.Bind<IWorkoutPlayerFactory>().To<WorkoutPlayerFactory>();
            // The ride models that take a player factory are built with one by their navigations;
            // resolved on its own it gives the player of the ride in progress.
            kernel.Bind<Func<IWorkoutPlayer>>().ToMethod(ctx => () => ctx.Kernel.Get<RideService>().Current);
            // The sync listener is both a ride listener and a completing listener, one instance.
            Share(kernel, typeof(SyncRideLifecycleListener), typeof(IRideServiceListener), typeof(IWorkoutCompletingListener));
            kernel.Bind<IRideServiceListener>().To<RideServiceSoundListener>();
            kernel.Bind<IWorkoutCompletingListener>().To<MemberRecommendationsWorkoutCompletingListener>();
            kernel.Bind<IWorkoutCompletingListener>().To<UploadLogsOnWorkoutCompletingListener>();
            kernel.Bind<ISoundService>().To<SoundServiceStandIn>();
            kernel.Bind<IKeyboardShortcutHandler>().To<KeyboardShortcutHandler>();
        }

        /// <summary>
        /// The device layer in process, calibration handlers, trainer settings.
        /// </summary>
        private static void BindDevices(IKernel kernel, DesktopCommandLineArgs options)
        {
            // Bound here: the device layer's Bluetooth check reads the OS while it is set up.
            kernel.Bind<ISystemInfoProvider>().To<DesktopSystemInfoProvider>();
            Share(kernel, typeof(DevicePersistence), typeof(IDevicePersistence), typeof(IAntDeviceIdentityChangedListener));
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
            kernel.Bind<IClientDeviceInfoTracker>().To<DesktopClientDeviceInfoTracker>();
            kernel.Bind<IReportingService>().To<DesktopRaygunReportingService>();
            kernel.Bind<IElectronInstallerService>().To<ElectronInstallerService>();
            kernel.Bind<IElectronMigrationService>().To<ElectronMigrationService>();
            kernel.Bind<IAppUpdateService>().To<AppUpdateService>()
                .WithConstructorArgument("updateFolderUrl", options.UpdateFolderUrl);
        }

        /// <summary>
        /// Runs the start-up hooks in the order the code needs them and shows the first screen:
        /// the login screen while no member is signed in; a restored member goes on to sync as
        /// LoginNavigation does. Returns the window's content.
        /// </summary>
        public static ShellViewModel Start(IKernel kernel)
        {
            // Reporting first, so that failures of the rest can be reported.
            kernel.Get<IReportingService>().Initialize();
            RxApp.MainThreadScheduler = kernel.Get<ISchedulerProvider>().MainThreadScheduler;
            RxApp.DefaultExceptionHandler = kernel.Get<RxAppDefaultExceptionHandler>();
            var accessor = kernel.Get<IAccessor>();
            AfterIoCRegistrations.DoAfterRegistrationsSetup(accessor);
            kernel.Get<ScriptRunner>().RunAll();
            kernel.Get<IDeviceStartupService>().Initialize();
            kernel.Get<DeviceConnectedService>().Initialize();
            kernel.Get<IRideService>().Initialize();

            var presentation = kernel.Get<IPresentationEngine>();
            // The plans region opens on the training phases.
            presentation.Register(RegionNames.Plans, () => kernel.Get<PlanPhasesViewModel>());
            var shell = kernel.Get<ShellViewModel>();
            var memberService = kernel.Get<IMemberService>();
            // At log-out the screens past log-in leave the Modal region before the login screen shows.
            memberService.CurrentMemberChanged.Where(member => member == null)
                .Subscribe(_ =>
                {
                    presentation.RemoveAll(RegionNames.Modal);
                    presentation.Add<LoginViewModel>(RegionNames.ShellContent, removeSiblings: true);
                });
            if (memberService.CurrentMember == null)
            {
                presentation.Add<LoginViewModel>(RegionNames.ShellContent, removeSiblings: true);
            }
            else
            {
                presentation.Add<SyncViewModel>(RegionNames.ShellContent, getModel: () => kernel.Get<MemberModelCache>(), removeSiblings: true);
            }
            // Syncs once a member is signed in and loads the model caches after each sync; after the
            // first screen, which listens for the end of the sync.
            kernel.Get<MemberDataLoader>().Start();
            return shell;
        }
    }
}
