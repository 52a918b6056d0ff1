/*
 * Declares a single path that shows DeviceViewModel in the modal region, fed with the help item's
 * own Model. SelectDevice awaits that path for the given item.
 */
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class DeviceHelpItemNavigation : NavigationModule<DeviceHelpItemViewModel>
    {
        public DeviceHelpItemNavigation(IAccessor accessor) : base(accessor)
        {
            SelectPhysicalDevice = As()
                .Show<DeviceViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel((viewModel, _) => viewModel.Model);
        }

        IPathInvokable<DeviceHelpItemViewModel, Unit> SelectPhysicalDevice { get; }

        public async Task SelectDevice(DeviceHelpItemViewModel viewModel)
        {
            await SelectPhysicalDevice.Invoke(viewModel, Unit.Default);
        }
    }
}
