/*
 * Takes the user from the subscription screen back to the profile screen. The path shows
 * ProfileViewModel in the Modal region, reusing an existing one. GetDependency<MemberModelCache>
 * is passed as a method group, so the constructor itself never fetches the cache.
 */
using System.Reactive;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop.Navigation
{
    public class SubscriptionNavigation : NavigationModule<SubscriptionViewModel>
    {
        private readonly IPathInvokable<SubscriptionViewModel, Unit> _profilePath;

        public SubscriptionNavigation(ElneTia.Interfaces.IAccessor accessor) : base(accessor)
        {
            _profilePath = As()
                .Show<ProfileViewModel>()
                .ByItself()
                    .In(RegionNames.Modal)
                    .ReuseIfExists()
                .WithModel(GetDependency<MemberModelCache>);
        }

        public Task ReturnToProfile(SubscriptionViewModel viewModel) => _profilePath.Invoke(viewModel, Unit.Default);
    }
}
