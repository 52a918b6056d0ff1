/*
 * Builds the navigation shell's view model. Three commands open the profile, settings and support
 * pages. A username property follows the cached member, and a minimized ride view model follows
 * the cached current ride. When the ride cache's Current changes, the ride is wrapped in a
 * RideMinimizedViewModel, and the RideMinimizedViewModel setter moves the navigation engine
 * registration from the old wrapper to the new one. Five seconds after construction, release notes
 * are opened if a member is cached and the service asks for them.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class NavigationViewModel : ViewModel<object>
    {
        private NavigationNavigation _navigation;
        private INavigationEngine _navigationEngine;
        private RideMinimizedViewModel _rideMinimizedViewModel;
        private readonly ObservableAsPropertyHelper<string> _username;

        public NavigationViewModel(IAccessor accessor, MemberModelCache memberModelCache, RideModelCache rideModelCache, IReleaseNotesService releaseNotesService) : base(accessor)
        {
            if (memberModelCache == null)
            {
                throw new ArgumentNullException(nameof(memberModelCache));
            }

            if (rideModelCache == null)
            {
                throw new ArgumentNullException(nameof(rideModelCache));
            }

            NavigateToProfile = DisablingCommand.CreateFromTask(_ => Navigation.NavigateToProfileAsync(this));
            NavigateToSettings = DisablingCommand.CreateFromTask(_ => Navigation.NavigateToSettingsAsync(this));
            NavigateToSupport = DisablingCommand.CreateFromTask(_ => Navigation.NavigateToSupportAsync(this));

            // ObservableForProperty skips the initial value by default, so a ride that is already
            // current at construction is not wrapped until Current changes again. Each change is
            // handled on the UI thread.
            rideModelCache
                .ObservableForProperty(c => c.Current)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => SetRideMinimizedViewModel(x.GetValue()))
                .RegisterWith(this);

            // WhenAnyValue emits the current name at once and again on every change. A blank or
            // whitespace name becomes the placeholder, so "" gives "Username" and "ann" stays
            // "ann".
            memberModelCache.WhenAnyValue(c => c.Current.Username)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(n => string.IsNullOrWhiteSpace(n) ? "Username" : n)
                .ToProperty(this, vm => vm.Username, out _username)
                .RegisterWith(this);

            // Runs once, 5000 ms after construction. Both conditions are read at that moment, not
            // when the view model is created.
            Task.Delay(5000).ToObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(async _ =>
            {
                if (memberModelCache.Current != null && releaseNotesService.ShouldShowReleaseNotes())
                {
                    await Navigation.NavigateToReleaseNotesAsync(this);
                }
            });
        }

        /// <summary>
        /// Resolved on first access and then reused; the commands reach it only when they execute.
        /// </summary>
        public NavigationNavigation Navigation => _navigation ?? (_navigation = GetDependency<NavigationNavigation>());

        public RideMinimizedViewModel RideMinimizedViewModel
        {
            get => _rideMinimizedViewModel;
            set
            {
                var currentModel = _rideMinimizedViewModel;
                // RaiseAndSetIfChanged returns the new value. If that equals the old one, nothing
                // changed and the engine registrations are left as they are.
                if (currentModel == this.RaiseAndSetIfChanged(ref _rideMinimizedViewModel, value))
                {
                    return;
                }

                // The old wrapper is deregistered before the new one is registered. Either may be
                // null, which happens when a ride is first shown or when it is cleared.
                if (currentModel != null)
                {
                    NavigationEngine.Deregister(currentModel);
                }

                if (value != null)
                {
                    NavigationEngine.Register(value);
                }
            }
        }

        public ReactiveCommand<object, System.Reactive.Unit> NavigateToProfile { get; }
        public ReactiveCommand<object, System.Reactive.Unit> NavigateToSettings { get; }
        public ReactiveCommand<object, System.Reactive.Unit> NavigateToSupport { get; }

        public INavigationEngine NavigationEngine => _navigationEngine ?? (_navigationEngine = GetDependency<INavigationEngine>());

        public string Username => _username.Value;

        /// <summary>
        /// A null ride clears the minimized view model. Otherwise one is taken from Accessor and
        /// given the ride as its model before it is assigned through the property, so registration
        /// happens with the model already set.
        /// </summary>
        private void SetRideMinimizedViewModel(RideModel model)
        {
            RideMinimizedViewModel viewModel = null;

            if (model != null)
            {
                viewModel = Accessor.Get<RideMinimizedViewModel>();
                viewModel.Model = model;
            }

            RideMinimizedViewModel = viewModel;
        }
    }
}
