/*
 * Builds the Ninject container for the embedded Windows WebSocket host in two calls:
 * GetKernelWithReporting creates the kernel and starts error reporting, then SetupRestOfKernel
 * initializes the logger, binds stubs, and calls SetupDevices for recorders, device service,
 * connectors and scheduler. Most bindings resolve lazily, but reporting, the logger, the Bluetooth
 * checker and the scheduler are resolved during setup, so whatever they need must be bound first.
 * Startup options choose between Jest test connectors, dummy connectors and real ANT, Bluetooth or
 * Bluegiga hardware.
 */
using System;
using Ninject;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Planning.Bindings.Resolvers;
using ElneTia.Client.Interfaces;
using ElneTia.Devices;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.HAL.Bluegiga;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Devices.Ninject;
using ElneTia.Devices.Platform;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using ElneTia.Devices.Studio;
using ElneTia.Devices.Studio.Ant;
using ElneTia.Devices.Studio.Bluegiga;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Devices.Windows;
using ElneTia.Devices.Windows.ANT;
using ElneTia.Devices.Windows.Bluegiga;
using ElneTia.Devices.Windows.Bluetooth;
using ElneTia.Embedded.Mac;
using ElneTia.Embedded.WebSocketDevice;
using ElneTia.Interfaces;
using ElneTia.Interfaces.ImplementationUtil;
using ElneTia.NonPortable;
using TimeProvider = ElneTia.Interfaces.ImplementationUtil.TimeProvider;

namespace ElneTia.Embedded.Windows
{
    public class WebSocketKernel
    {
        public static IKernel GetKernelWithReporting(IStartupOptions options)
        {
            // The kernel as default scope makes every binding without an explicit scope yield one
            // instance per kernel, so the later bindings that omit InSingletonScope still share an
            // instance.
            var kernel = new StandardKernel(new NinjectSettings
            {
                DefaultScopeCallback = ctx => ctx.Kernel,
                AllowNullInjection = true,
            });

            kernel.Bind<ISystemInfoProvider>().To<SystemInfoProvider>().InSingletonScope();
            kernel.Bind<IFileStore>().To<FileStore>().InSingletonScope();
            kernel.Bind<WebSocketLogger>().ToSelf().InSingletonScope();
            // IFileLogger forwards to the WebSocketLogger singleton, so both keys yield the same
            // logger object.
            kernel.Bind<IFileLogger>().ToMethod(ctx => ctx.Kernel.Get<WebSocketLogger>());
            kernel.Bind<IReportingService>().To<EmbeddedWindowsRaygunReportingService>().InSingletonScope();
            // Reporting is resolved and initialized here, before any later binding or resolution
            // in setup can fail.
            kernel.Get<IReportingService>().Initialize();

            return kernel;
        }

        /// <summary>
        /// Must follow GetKernelWithReporting; the logger is initialized only if IFileLogger still
        /// resolves to WebSocketLogger, otherwise the cast gives null and the call is skipped.
        /// </summary>
        public static void SetupRestOfKernel(IKernel kernel, IStartupOptions options)
        {
            (kernel.Get<IFileLogger>() as WebSocketLogger)?.Initialize();

            kernel.Bind<IAntDeviceIdentityChangedListener>().To<NullAntDeviceIdentityChangedListener>();
            kernel.Bind<IDeviceAutoconnector>().To<FakeDeviceAutoconnector>().InSingletonScope();
            kernel.Bind<IActionTracker>().To<NullActionTracker>().InSingletonScope();
            // The trainer mode manager is always a stub in this wiring.
            kernel.Bind<ITrainerModeManager>().To<StubTrainerModeManager>();
            // The embedded module swaps in a stub device controller; the four bindings above cover
            // what SetupDevices leaves to its caller.
            SetupDevices(kernel, options, new EmbeddedElneTiaDevicesModule());

            kernel.Bind<IWebsocketDeviceService>().To<WebsocketDeviceService>().InSingletonScope();
        }

        /// <summary>
        /// The device layer: recorders, device service, the given devices module, hardware
        /// connectors and scheduler. The caller binds IAntDeviceIdentityChangedListener,
        /// IDeviceAutoconnector, ITrainerModeManager and IActionTracker; the desktop client shares it.
        /// </summary>
        public static void SetupDevices(IKernel kernel, IStartupOptions options, INinjectModule devicesModule)
        {
            // The Pipe option goes to the RecordingNotifier constructor parameter named types;
            // renaming that parameter breaks activation at resolve time, not at compile time.
            kernel.Bind<IRecordingNotifier>().To<RecordingNotifier>().WithConstructorArgument("types", options.Pipe);

            // Each recorder is a singleton under its own interface and is also an
            // IDeviceFileRecorder forwarding to that singleton, so injecting all
            // IDeviceFileRecorder bindings yields those three objects, while asking for a single
            // one is ambiguous.
            kernel.Bind<IRecorder>().To<Devices.Studio.Ant.FileRecorder>().InSingletonScope();
            kernel.Bind<IDeviceFileRecorder>().ToMethod(ctx => ctx.Kernel.Get<IRecorder>());
            kernel.Bind<IBluetoothRecorder>().To<Windows10BluetoothFileRecorder>().InSingletonScope();
            kernel.Bind<IDeviceFileRecorder>().ToMethod(ctx => ctx.Kernel.Get<IBluetoothRecorder>());
            kernel.Bind<IBluegigaRecorder>().To<BluegigaFileRecorder>().InSingletonScope();
            kernel.Bind<IDeviceFileRecorder>().ToMethod(ctx => ctx.Kernel.Get<IBluegigaRecorder>());

            kernel.Bind<IDeviceService>().To<WindowsDeviceService>().InSingletonScope();
            // Loading runs the module's registrations against this kernel;
            // EmbeddedElneTiaDevicesModule binds IDeviceController to the stub controller.
            kernel.Load(devicesModule);

            // One shared clock whose delegate reads UtcNow on every call, so callers get the
            // current time, not the setup time.
            kernel.Bind<ITimeProvider>().ToConstant(new TimeProvider(() => DateTimeOffset.UtcNow));

            kernel.Bind<IBluetoothWindows10CompatibilityChecker>().To<BluetoothWindows10CompatibilityChecker>();

            if (options.ForJest)
            {
                kernel.Bind<IJestTestsWebSocketMessageHandler>().ToMethod(context =>
                    context.Kernel.Get<JestTestsWebSocketMessageHandler>());
            }
            else
            {
                kernel.Bind<IJestTestsWebSocketMessageHandler>().To<DummyJestTestsWebSocketTransceiver>();
            }

            // Precedence: ForJest wins over DisableBluetooth, which wins over hardware detection;
            // every branch binds both a Bluegiga and a Bluetooth connector.
            if (options.ForJest)
            {
                kernel.Bind<IBluegigaHardwareConnector>().To<DummyBluegigaHardwareConnector>().InSingletonScope();
                kernel.Bind<JestTestsBluetoothHardwareConnector>().ToSelf().InSingletonScope();
                kernel.Bind<IBluetoothHardwareConnector>()
                    .ToMethod(context => context.Kernel.Get<JestTestsBluetoothHardwareConnector>());
            }
            else if (options.DisableBluetooth)
            {
                kernel.Bind<IBluegigaHardwareConnector>().To<DummyBluegigaHardwareConnector>().InSingletonScope();
                kernel.Bind<IBluetoothHardwareConnector>().To<DummyBluetoothHardwareConnector>().InSingletonScope();
            }
            else
            {
                // The checker is resolved during setup, so its binding above must come first.
                var bluetoothCompatibilityChecker = kernel.Get<IBluetoothWindows10CompatibilityChecker>();
                var bluetoothIsCompatible = bluetoothCompatibilityChecker.IsCompatible;
                var bluetoothIsAvailable = WindowsBluetooth.IsAvailable();

                // Only one radio gets a real connector: native Bluetooth when it is both available
                // and compatible, otherwise Bluegiga; Bluetooth present but incompatible selects
                // BluegigaHardwareConnector plus a dummy Bluetooth connector.
                if (!bluetoothIsAvailable || !bluetoothIsCompatible)
                {
                    kernel.Bind<IBluegigaHardwareConnector>().To<BluegigaHardwareConnector>().InSingletonScope();
                    kernel.Bind<IBluetoothHardwareConnector>().To<DummyBluetoothHardwareConnector>();
                }
                else
                {
                    kernel.Bind<IBluetoothHardwareConnector>().To<BluetoothHardwareConnector>().InSingletonScope();
                    kernel.Bind<IBluegigaHardwareConnector>().To<DummyBluegigaHardwareConnector>().InSingletonScope();
                }
            }

            // Create runs once here, and every IDeviceScheduler consumer shares that instance.
            kernel.Bind<IDeviceScheduler>().ToConstant(DeviceSchedulerWrapper.Create());
            kernel.Bind<IAntPendingDevicesTracker>().To<AntPendingDevicesTracker>().InSingletonScope();
            // Same precedence as Bluetooth: the Jest connector, then the dummy when dongle
            // detection is disabled, otherwise the real ANT connector.
            if (options.ForJest)
            {
                kernel.Bind<JestTestsANTHardwareConnector>().ToSelf().InSingletonScope();
                kernel.Bind<IANTHardwareConnector>()
                    .ToMethod(context => context.Kernel.Get<JestTestsANTHardwareConnector>());
            }
            else if (options.DisableAntDongleDetection)
            {
                kernel.Bind<IANTHardwareConnector>().To<DummyANTHardwareConnector>().InSingletonScope();
            }
            else
            {
                kernel.Bind<IANTHardwareConnector>().To<ANTHardwareConnector>().InSingletonScope();
            }
            // CompuTrainer connectors are always stubs in this wiring.
            kernel.Bind<ICompuTrainerConnector>().To<DummyCompuTrainerConnector>().InSingletonScope();
            kernel.Bind<INativeCompuTrainerConnector>().To<StubNativeCompuTrainerConnector>().InSingletonScope();
        }
    }
}
