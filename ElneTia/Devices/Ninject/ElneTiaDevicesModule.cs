/*
 * Wires the device client's services into the Ninject kernel: discovery tracking, device
 * lifecycle, ANT channel and command handling, the sensor update filters, the device controller,
 * and the per-platform device factories. Most services are singletons, so every consumer shares
 * one instance. Filters and the controller are bound once as their concrete type and then exposed
 * through their interface by a lookup of that concrete binding, so both routes reach the same
 * object. Bluegiga and Bluetooth each receive a set of factory bindings under one interface, so
 * those factories must be resolved as a collection. RegisterDeviceController is virtual, so a
 * derived module can replace the controller registration.
 */
using Ninject;
using Ninject.Activation;
using Ninject.Modules;
using System;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.HierarchyFilters;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.Bluegiga;
using ElneTia.Devices.Platform.Bluetooth;
using static ElneTia.Devices.Platform.ANT.AbstractAntNonAndroidDevice;

namespace ElneTia.Devices.Ninject
{
    public class ElneTiaDevicesModule : NinjectModule
    {
        public override void Load()
        {
            // Discovery tracking and user-facing discovery are singletons, so any state they keep
            // is shared across every consumer.
            Kernel.Bind<IDeviceDiscoveryTracking>().To<DeviceDiscoveryTracking>().InSingletonScope();
            Kernel.Bind<IUserFacingDeviceDiscovery>().To<UserFacingDeviceDiscovery>().InSingletonScope();

            // This binding has no scope, so Ninject's default transient scope applies and each
            // resolution builds a new FakeDualbandDetector, unlike the singletons around it.
            Kernel.Bind<IDualbandDetector>().To<FakeDualbandDetector>();
            Kernel.Bind<IDeviceLifecycleController>().To<DeviceLifecycleController>().InSingletonScope();

            // The ANT tracker, connector, quality reporter and command queue are each one shared
            // instance per kernel.
            Kernel.Bind<IAntChannelTracker>().To<AntChannelTracker>().InSingletonScope();
            Kernel.Bind<IAntConnector>().To<AntConnector>().InSingletonScope();
            Kernel.Bind<AntConnectionQualityReporter>().ToSelf().InSingletonScope();
            Kernel.Bind<IANTCommandQueue>().To<ANTCommandQueue>().InSingletonScope();

            // The concrete filter is the singleton, and the interface forwards to it through Get,
            // so code that asks for CadenceUpdateFilter or ICadenceUpdateFilter gets one object.
            // If the interface were bound with its own To<>().InSingletonScope(), there would be
            // two separate instances with separate state. The same pattern repeats for each filter
            // and helper below.
            Kernel.Bind<CadenceUpdateFilter>().ToSelf().InSingletonScope();
            Kernel.Bind<ICadenceUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<CadenceUpdateFilter>());

            Kernel.Bind<HeartRateUpdateFilter>().ToSelf().InSingletonScope();
            Kernel.Bind<IHeartRateUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<HeartRateUpdateFilter>());

            Kernel.Bind<SpeedUpdateFilter>().ToSelf().InSingletonScope();
            Kernel.Bind<ISpeedUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<SpeedUpdateFilter>());

            Kernel.Bind<SpeedSpikeFilter>().ToSelf().InSingletonScope();
            Kernel.Bind<ISpeedSpikeFilter>().ToMethod(ctx => ctx.Kernel.Get<SpeedSpikeFilter>());

            Kernel.Bind<PowerUpdateFilter>().ToSelf().InSingletonScope();
            Kernel.Bind<IPowerUpdateFilter>().ToMethod(ctx => ctx.Kernel.Get<PowerUpdateFilter>());

            Kernel.Bind<PowerMatchHelper>().ToSelf().InSingletonScope();
            Kernel.Bind<IPowerMatchHelper>().ToMethod(ctx => ctx.Kernel.Get<PowerMatchHelper>());

            // This is called from Load, so an override takes effect during module loading. An
            // override that does not bind IDeviceController leaves that service with no binding.
            RegisterDeviceController();

            // BLUEGIGA FACTORIES
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.HeartRateFactory>().InSingletonScope();
            // Each line adds another binding for IBluegigaDeviceFactory, so the factories must be
            // resolved as a collection, for example through GetAll or an IEnumerable parameter.
            // Resolving the interface on its own fails once more than one binding exists. Each
            // factory is a singleton.
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.SpeedCadenceFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.CyclingPowerFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.FtmsFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.InrideFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.InRideTwoFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.KineticSmartControlFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.TacxFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.KickrFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.OneUpUsaFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.PowerBeamProFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.EliteFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.EmotionFactory>().InSingletonScope();
            Kernel.Bind<IBluegigaDeviceFactory>().To<Platform.Bluegiga.Devices.WattBikeFactory>().InSingletonScope();

            // BLUETOOTH FACTORIES
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.HeartRateFactory>().InSingletonScope();
            // The Bluetooth factories follow the same pattern as the Bluegiga ones, with one
            // singleton per factory bound under IBluetoothDeviceFactory.
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.SpeedCadenceFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.CyclingPowerFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.FtmsFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.InrideFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.InRideTwoFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.KineticSmartControlFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.TacxFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.KickrFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.OneUpUsaFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.PowerBeamProFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.EliteFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.EmotionFactory>().InSingletonScope();
            Kernel.Bind<IBluetoothDeviceFactory>().To<Platform.Bluetooth.Devices.WattBikeFactory>().InSingletonScope();

            Kernel.Bind<SharedCreationParameters>().ToSelf().InSingletonScope();
            // The Func defers resolution until it is invoked, and because the target is a
            // singleton, every call returns the same SharedCreationParameters instance.
            Kernel.Bind<Func<SharedCreationParameters>>().ToMethod((context) => () => context.Kernel.Get<SharedCreationParameters>());
        }

        /// <summary>
        /// The base version binds DeviceController as a singleton and forwards IDeviceController to
        /// that same instance. An override should bind both if other code depends on the concrete
        /// type.
        /// </summary>
        protected virtual void RegisterDeviceController()
        {
            Kernel.Bind<DeviceController>().ToSelf().InSingletonScope();
            Kernel.Bind<IDeviceController>().ToMethod(ctx => ctx.Kernel.Get<DeviceController>());
        }
    }
}
