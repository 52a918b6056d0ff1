/*
 * After login, replaces the shell content with the sync screen, which receives the member model
 * cache as its model.
 */
using System.Reactive;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class LoginNavigation : NavigationModule<LoginViewModel>
    {
        readonly IPathInvokable<LoginViewModel, Unit> _completePath;

        public LoginNavigation(IAccessor accessor)
            : base(accessor)
        {
            // The member cache is resolved only when CompleteAsync runs the path.
            _completePath = As()
                .Show<SyncViewModel>()
                .In(RegionNames.ShellContent)
                .ByItself()
                .WithModel(_ => GetDependency<MemberModelCache>());
        }

        public Task CompleteAsync(LoginViewModel viewModel)
        {
            return _completePath.Invoke(viewModel, Unit.Default);
        }
    }
}
