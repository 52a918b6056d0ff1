/*
 * Declares the navigation paths that the devices screen can follow, each built in the constructor
 * through the fluent As/Show/In/WithModel chain and kept as an invokable path. Public methods only
 * invoke a stored path with the calling view model. One path is not exposed through a method: it
 * is driven by a subscription that shows the search notification on its own.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class DevicesNavigation : NavigationModule<DevicesViewModel>
    {
        readonly IPathInvokable<DevicesViewModel, Unit> _legacyPath;

        public DevicesNavigation(IAccessor accessor)
            : base(accessor)
        {
            // The notification shown by NotifyLegacyAntAsync takes no real data, so each
            // invocation gets a new plain object as its model.
            _legacyPath = As()
                .Show<NotificationAntUsbOneViewModel>()
                .In(RegionNames.Notification)
                .WithModel(_ => new object());

            // Emits device information only while it is non-null and the Notification region
            // exists. CombineLatest waits until both streams have produced a value, so nothing
            // shows until RegionsChanged fires at least once. If a device arrives before the
            // region exists, the pair yields null and is filtered out. When the region later
            // appears, the latest device is re-emitted and shown.
            this.On<IDeviceInformation>(vm => vm.SearchingForPowerBeamPro
                    .CombineLatest(
                        PresentationEngine.RegionsChanged.Select(_ => PresentationEngine.RegionExists(RegionNames.Notification)).DistinctUntilChanged(),
                        (deviceInfo, regionExists) => deviceInfo != null && regionExists ? deviceInfo : default(IDeviceInformation))
                    .Where(i => i != null))
                .Show<PowerBeamProSearchingViewModel>()
                .In(RegionNames.Notification)
                .WithModel(m => m);

            // The help model is fetched from the accessor each time the path runs, not when the
            // constructor runs.
            Help = As()
                .Show<DeviceHelpViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .ReuseIfExists()
                .WithModel(_ => accessor.Get<DeviceHelpModel>());

            // This path uses the parameterless WithModel overload, so the member cache is resolved
            // when the path is invoked.
            ConnectVirtualDevice = As()
                .Show<VirtualPowerDeviceViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .ReuseIfExists()
                .WithModel(() => GetDependency<MemberModelCache>());
        }

        public Task NotifyLegacyAntAsync(DevicesViewModel viewModel)
        {
            return _legacyPath.Invoke(viewModel, Unit.Default);
        }

        IPathInvokable<DevicesViewModel, Unit> Help { get; }

        IPathInvokable<DevicesViewModel, Unit> ConnectVirtualDevice { get; }

        public void ShowHelp(DevicesViewModel viewModel)
        {
            Help.Invoke(viewModel, Unit.Default);
        }

        public Task ShowVirtualPowerSettings(DevicesViewModel viewModel)
        {
            return ConnectVirtualDevice.Invoke(viewModel, Unit.Default);
        }
    }
}
