/*
 * Builds the Ninject container for an embedded Mac host that serves devices over a WebSocket.
 * Setup happens in two calls. GetKernelWithReporting registers system info, file storage, logging
 * and error reporting, and initializes reporting. SetupRestOfKernel must then be given that same
 * kernel: it resolves IFileLogger and adds the recorders, device services, hardware connectors,
 * data filters and Bluetooth device factories. The startup options decide whether the Bluetooth
 * and ANT connectors are test, dummy or real.
 */
using Ninject;
using Ninject.Syntax;
using System;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.HierarchyFilters;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.AndroidAnt;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.HAL.Bluegiga;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Devices.iOS.Bluetooth;
using ElneTia.Devices.Mac;
using ElneTia.Devices.Platform.AndroidAnt;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Devices;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using ElneTia.Devices.Studio;
using ElneTia.Devices.Studio.Ant;
using ElneTia.Devices.Studio.Bluegiga;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Embedded.WebSocketDevice;
using ElneTia.Interfaces;
using ElneTia.Interfaces.ImplementationUtil;
using ElneTia.NonPortable;
using TimeProvider = ElneTia.Interfaces.ImplementationUtil.TimeProvider;

namespace ElneTia.Embedded.Mac
{
    public class WebSocketKernel
    {
        /// <summary>
        /// Returns a kernel in which reporting is already initialized, so it is active before any
        /// of the later registrations run.
        /// </summary>
        public static IKernel GetKernelWithReporting(IStartupOptions options)
        {
            // The default scope callback ties every binding without an explicit scope to the
            // kernel itself, so such bindings also yield one instance per kernel.
            // AllowNullInjection lets a binding that yields null be injected instead of raising an
            // activation error.
            var kernel = new StandardKernel(new NinjectSettings { DefaultScopeCallback = ctx => ctx.Kernel, AllowNullInjection = true });
            kernel.Bind<ISystemInfoProvider>().To<SystemInfoProvider>().InSingletonScope();
            kernel.Bind<IFileStore>().To<FileStore>().InSingletonScope();
            kernel.Bind<WebSocketLogger>().ToSelf().InSingletonScope();
            // Resolves to the WebSocketLogger singleton, so IFileLogger and WebSocketLogger share
            // one instance; SetupRestOfKernel relies on this when it casts IFileLogger back to
            // initialize it.
            kernel.Bind<IFileLogger>().ToMethod(ctx => ctx.Kernel.Get<WebSocketLogger>());
            kernel.Bind<IReportingService>().To<EmbeddedMacRaygunReportingService>().InSingletonScope();
            var reportingService = kernel.Get<IReportingService>();
            reportingService.Initialize();
            return kernel;
        }

        /// <summary>
        /// Initializes the logger only if IFileLogger still resolves to a WebSocketLogger, because
        /// the as-cast combined with ?. silently skips any other type. The rest of the method only
        /// adds bindings, and the options branches choose the implementations.
        /// </summary>
        public static void SetupRestOfKernel(IKernel kernel, IStartupOptions options)
        {
            ((kernel.Get<IFileLogger>() as WebSocketLogger))?.Initialize();
            // options.Pipe is passed to RecordingNotifier's constructor parameter named "types".
            kernel.Bind<IRecordingNotifier>().To<RecordingNotifier>().WithConstructorArgument("types", options.Pipe);
            kernel.Bind<IRecorder>().To<Devices.Studio.Ant.FileRecorder>().InSingletonScope();
            // IDeviceFileRecorder is bound twice, here and below, so consumers must take all
            // bindings, for example through GetAll or an injected IEnumerable. A single
            // Get<IDeviceFileRecorder> would fail with an ambiguous-binding error.
            kernel.Bind<IDeviceFileRecorder>().ToMethod(ctx => ctx.Kernel.Get<IRecorder>());
            kernel.Bind<IBluetoothRecorder>().To<CoreBluetoothFileRecorder>();
            kernel.Bind<IDeviceFileRecorder>().ToMethod(ctx => ctx.Kernel.Get<IBluetoothRecorder>());
            kernel.Bind<IBluegigaRecorder>().To<Devices.Studio.Bluegiga.NullRecorder>().InSingletonScope();
            kernel.Bind<IDeviceService>().To<DeviceService>().InSingletonScope();
            kernel.Bind<IAntDeviceIdentityChangedListener>().To<NullAntDeviceIdentityChangedListener>();
            kernel.Bind<IDeviceAutoconnector>().To<FakeDeviceAutoconnector>().InSingletonScope();
            kernel.Bind<IActionTracker>().To<NullActionTracker>().InSingletonScope();
            RegistrationsCorrespondingToElneTiaDevicesModule(kernel);

            // The delegate is evaluated each time the time is read, so the constant provider still
            // returns the current UTC time rather than the setup time.
            kernel.Bind<ITimeProvider>().ToConstant(new TimeProvider(() => DateTimeOffset.UtcNow));
            if (options.ForJest)
            {
                // The concrete handler has no explicit binding here, so Ninject self-binds it and
                // applies the kernel-wide default scope.
                kernel.Bind<IJestTestsWebSocketMessageHandler>().ToMethod<JestTestsWebSocketMessageHandler>(context => context.Kernel.Get<JestTestsWebSocketMessageHandler>());
            }
            else
            {
                kernel.Bind<IJestTestsWebSocketMessageHandler>().To<DummyJestTestsWebSocketTransceiver>();
            }
            // ForJest is checked before DisableBluetooth, so in Jest mode the test connector is
            // used even when Bluetooth is disabled.
            if (options.ForJest)
            {
                // Binding the concrete type as a singleton and routing the interface through it
                // means that resolving either one yields the same connector instance.
                kernel.Bind<JestTestsBluetoothHardwareConnector>().ToSelf().InSingletonScope();
                kernel.Bind<IBluetoothHardwareConnector>().ToMethod(context => context.Kernel.Get<JestTestsBluetoothHardwareConnector>());
            }
            else if (options.DisableBluetooth)
            {
                kernel.Bind<IBluetoothHardwareConnector>().To<DummyBluetoothHardwareConnector>().InSingletonScope();
            }
            else
            {
                kernel.Bind<IBluetoothHardwareConnector>().To<BluetoothHardwareConnector>().InSingletonScope();
            }

            {
                // Create is called once, during setup, and that one scheduler is shared by
                // everything that resolves IDeviceScheduler.
                kernel.Bind<IDeviceScheduler>().ToConstant(DeviceSchedulerWrapper.Create());
                kernel.Bind<IAndroidAntHardwareConnector>().To<NullAndroidAntHardwareConnector>().InSingletonScope();
                kernel.Bind<IAndroidAntDeviceConnectorManager>().To<NullAndroidAntDeviceConnectorManager>().InSingletonScope();
                kernel.Bind<IAntPendingDevicesTracker>().To<AntPendingDevicesTracker>().InSingletonScope();
                // As with Bluetooth, ForJest takes precedence over DisableAntDongleDetection, and
                // the real ANT connector is used only when neither option is set.
                if (options.ForJest)
                {
                    kernel.Bind<JestTestsANTHardwareConnector>().ToSelf().InSingletonScope();
                    kernel.Bind<IANTHardwareConnector>().ToMethod(context => context.Kernel.Get<JestTestsANTHardwareConnector>());
                }
                else if (options.DisableAntDongleDetection)
                {
                    kernel.Bind<IANTHardwareConnector>().To<DummyANTHardwareConnector>().InSingletonScope();
                }
                else
                {
                    kernel.Bind<IANTHardwareConnector>().To<ANTHardwareConnector>().InSingletonScope();
                }
            }

            // Bluegiga and CompuTrainer always get dummy or stub connectors, whatever the startup
            // options say.
            kernel.Bind<IBluegigaHardwareConnector>().To<DummyBluegigaHardwareConnector>().InSingletonScope();
            kernel.Bind<ICompuTrainerConnector>().To<DummyCompuTrainerConnector>().InSingletonScope();
            kernel.Bind<INativeCompuTrainerConnector>().To<StubNativeCompuTrainerConnector>().InSingletonScope();
            kernel.Bind<ITrainerModeManager>().To<StubTrainerModeManager>();
            kernel.Bind<IWebsocketDeviceService>().To<WebsocketDeviceService>().InSingletonScope();
        }

        /// <summary>
        /// Registers device discovery, lifecycle control, ANT channel and command handling, the
        /// sensor update filters, and the Bluetooth device factories.
        /// </summary>
        private static void RegistrationsCorrespondingToElneTiaDevicesModule(IKernel kernel)
        {
            kernel.Bind<IDeviceDiscoveryTracking>().To<DeviceDiscoveryTracking>().InSingletonScope();
            kernel.Bind<IUserFacingDeviceDiscovery>().To<UserFacingDeviceDiscovery>().InSingletonScope();
            kernel.Bind<IDualbandDetector>().To<ElneTia.Devices.Client.DualbandDetection.DualbandDetector>();
            kernel.Bind<IDeviceLifecycleController>().To<DeviceLifecycleController>().InSingletonScope();
            kernel.Bind<IAntChannelTracker>().To<AntChannelTracker>().InSingletonScope();
            kernel.Bind<IAntConnector>().To<AntConnector>().InSingletonScope();
            kernel.Bind<AntConnectionQualityReporter>().ToSelf().InSingletonScope();
            kernel.Bind<IANTCommandQueue>().To<ANTCommandQueue>().InSingletonScope();
            // Each filter follows one pattern: a self-bound singleton plus an interface that
            // forwards to it, so the concrete type and the interface share one instance.
            kernel.Bind<CadenceUpdateFilter>().ToSelf().InSingletonScope();
            kernel.Bind<ICadenceUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<CadenceUpdateFilter>());
            kernel.Bind<HeartRateUpdateFilter>().ToSelf().InSingletonScope();
            kernel.Bind<IHeartRateUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<HeartRateUpdateFilter>());
            kernel.Bind<SpeedUpdateFilter>().ToSelf().InSingletonScope();
            kernel.Bind<ISpeedUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<SpeedUpdateFilter>());
            kernel.Bind<SpeedSpikeFilter>().ToSelf().InSingletonScope();
            kernel.Bind<ISpeedSpikeFilter>().ToMethod(ctx => ctx.Kernel.Get<SpeedSpikeFilter>());
            kernel.Bind<PowerUpdateFilter>().ToSelf().InSingletonScope();
            kernel.Bind<IPowerUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<PowerUpdateFilter>());
            kernel.Bind<PowerMatchHelper>().ToSelf().InSingletonScope();
            kernel.Bind<IPowerMatchHelper>().ToMethod(ctx => ctx.Kernel.Get<PowerMatchHelper>());
            // The device controller is a stub singleton here.
            kernel.Bind<IDeviceController>().To<StubDeviceController>().InSingletonScope();
            // Fourteen IBluetoothDeviceFactory bindings follow, each a singleton. Consumers must
            // resolve them as a collection, because a single-instance request would be ambiguous.
            kernel.Bind<IBluetoothDeviceFactory>().To<HeartRateFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<SpeedCadenceFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<CyclingPowerFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<FtmsFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<InrideFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<InRideTwoFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<KineticSmartControlFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<TacxFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<KickrFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<OneUpUsaFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<PowerBeamProFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<EliteFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<EmotionFactory>().InSingletonScope();
            kernel.Bind<IBluetoothDeviceFactory>().To<WattBikeFactory>().InSingletonScope();
            kernel.Bind<AbstractAntNonAndroidDevice.SharedCreationParameters>().ToSelf().InSingletonScope();
            // The factory delegate asks the kernel on every call, and because the parameters are
            // bound as a singleton, every call returns the same object.
            kernel.Bind<Func<AbstractAntNonAndroidDevice.SharedCreationParameters>>().ToMethod(context => (() => context.Kernel.Get<AbstractAntNonAndroidDevice.SharedCreationParameters>()));
        }
    }
}
