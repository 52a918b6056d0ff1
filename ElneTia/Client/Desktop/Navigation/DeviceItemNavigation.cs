/*
 * Routes a device list item to one of two modal views. A PhysicalDeviceModel goes to
 * DeviceViewModel with the item's Model. Any other model goes to VirtualPowerDeviceViewModel,
 * whose model comes from MemberModelCache rather than from the item. ConnectDevice acts only on
 * virtual devices.
 */
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class DeviceItemNavigation : NavigationModule<DeviceItemViewModel>
    {
        public DeviceItemNavigation(IAccessor accessor) : base(accessor)
        {
            SelectPhysicalDevice = As()
                .Show<DeviceViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel((viewModel, _) => viewModel.Model);

            // Passed as a method group, so the MemberModelCache lookup happens whenever the path
            // asks for its model rather than here in the constructor.
            SelectVirtualDevice = As()
                .Show<VirtualPowerDeviceViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .ReuseIfExists(true)
                .WithModel(this.GetDependency<MemberModelCache>);

            // Built the same way as SelectVirtualDevice, but invoked only from ConnectDevice.
            ConnectVirtualDevice = As()
                .Show<VirtualPowerDeviceViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .ReuseIfExists(true)
                .WithModel(this.GetDependency<MemberModelCache>);
        }

        IPathInvokable<DeviceItemViewModel, Unit> SelectPhysicalDevice { get; }

        IPathInvokable<DeviceItemViewModel, Unit> SelectVirtualDevice { get; }

        IPathInvokable<DeviceItemViewModel, Unit> ConnectVirtualDevice { get; }

        public async Task ConnectDevice(DeviceItemViewModel viewModel)
        {
            // For any model other than VirtualDeviceModel, the task completes without navigating.
            if (viewModel.Model is VirtualDeviceModel)
            {
                await ConnectVirtualDevice.Invoke(viewModel, Unit.Default);
            }
        }

        public async Task SelectDevice(DeviceItemViewModel viewModel)
        {
            // Anything not physical, a null Model included, takes the virtual-device path.
            if (viewModel.Model is PhysicalDeviceModel)
            {
                await SelectPhysicalDevice.Invoke(viewModel, Unit.Default);
            }
            else
            {
                await SelectVirtualDevice.Invoke(viewModel, Unit.Default);
            }
        }
    }
}
