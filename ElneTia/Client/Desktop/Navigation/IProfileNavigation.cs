/*
 * Navigation module for the profile view, adding asynchronous actions to end a ride and view the
 * subscription.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop.Navigation {
    public interface IProfileNavigation : INavigationModule<ProfileViewModel> {
        Task EndRideAsync(ProfileViewModel viewModel);

        Task ViewSubscriptionAsync(ProfileViewModel viewModel);
    }
}
