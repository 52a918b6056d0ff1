/*
 * Builds four navigation paths from the NavigationViewModel to the profile, settings, support and
 * release-notes view models, and exposes one async method for each path. All four paths target the
 * modal region. Each path is composed once in the constructor and kept in a readonly field, so
 * every call only invokes a prebuilt path with Unit.Default as its argument.
 */
using System.Reactive;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class NavigationNavigation : NavigationModule<NavigationViewModel>
	{
		private readonly IPathInvokable<NavigationViewModel, Unit> _profilePath;
		private readonly IPathInvokable<NavigationViewModel, Unit> _releaseNotesPath;
		private readonly IPathInvokable<NavigationViewModel, Unit> _settingsPath;
		private readonly IPathInvokable<NavigationViewModel, Unit> _supportPath;

		public NavigationNavigation(IAccessor accessor) : base(accessor)
		{
			// Profile and settings both take their model from the MemberModelCache dependency. The
			// lookup sits inside a lambda, so it runs when the model factory is called, not when
			// the constructor runs.
			_profilePath = As()
				.Show<ProfileViewModel>()
				.ByItself()
				.In(RegionNames.Modal)
				.WithModel(() => GetDependency<MemberModelCache>());

			_settingsPath = As()
				.Show<SettingsViewModel>()
				.ByItself()
				.In(RegionNames.Modal)
				.WithModel(() => GetDependency<MemberModelCache>());

			_supportPath = As()
				.Show<SupportViewModel>()
				.ByItself()
				.In(RegionNames.Modal)
				.WithModel(() => new object());

			// Unlike the other three chains, this one omits ByItself(). Support and release notes
			// get a fresh placeholder object as their model on each invocation.
			_releaseNotesPath = As()
				.Show<ReleaseNotesViewModel>()
				.In(RegionNames.Modal)
				.WithModel(() => new object());
		}

		public Task NavigateToProfileAsync(NavigationViewModel viewModel)
		{
			return _profilePath.Invoke(viewModel, Unit.Default);
		}
		
		public Task NavigateToReleaseNotesAsync(NavigationViewModel viewModel)
		{
			return _releaseNotesPath.Invoke(viewModel, Unit.Default);
		}

		public Task NavigateToSettingsAsync(NavigationViewModel viewModel)
		{
			return _settingsPath.Invoke(viewModel, Unit.Default);
		}

		public Task NavigateToSupportAsync(NavigationViewModel viewModel)
		{
			return _supportPath.Invoke(viewModel, Unit.Default);
		}
	}
}
