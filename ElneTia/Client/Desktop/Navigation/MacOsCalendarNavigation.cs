/*
 * Routes clicks on macOS calendar items to the matching modal, or back to a ride that is already
 * running. SelectAsync looks at the item's content type and picks a path. A workout record goes
 * through a second overload, which compares it with RideModelCache.Current's player. If that
 * player is playing the same record and has started, the ride view is reused, and the shell fades
 * out before navigation and back in after it when the ride is in minimal mode. Otherwise the
 * record opens in a modal.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Calendar;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class MacOsCalendarNavigation : NavigationModule<MacOsCalendarViewModel>
    {
        readonly IPathInvokable<MacOsCalendarViewModel, WorkoutRecordModel> _returnToRidePath;
        readonly IPathInvokable<MacOsCalendarViewModel, Annotation> _selectAnnotation;
        readonly IPathInvokable<MacOsCalendarViewModel, CalendarPlannedActivityData> _selectPlannedActivity;
        readonly IPathInvokable<MacOsCalendarViewModel, WorkoutModel> _selectWorkoutPath;
        readonly IPathInvokable<MacOsCalendarViewModel, WorkoutRecordModel> _selectWorkoutRecordPath;

        public MacOsCalendarNavigation(IAccessor accessor)
            : base(accessor)
        {
            // The steps run in this order: OnNavigatingToRide is awaited, the existing
            // RideViewModel is reused with the current ride model, and then OnNavigatedToRide is
            // awaited.
            _returnToRidePath = this.As<WorkoutRecordModel>()
                .OnNavigatingAwait(OnNavigatingToRide)
                .Show<RideViewModel>()
                .In(RegionNames.Ride)
                .ReuseIfExists()
                .WithModel(() => RideModelCache.Current)
                .OnNavigatedAwait((_, targetViewModel) => OnNavigatedToRide(targetViewModel));

            _selectAnnotation = this.As<Annotation>()
                .Show<ViewModels.AnnotationViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel(m => m);

            _selectPlannedActivity = this.As<CalendarPlannedActivityData>()
                .Show<PlannedActivityViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel(m => m);

            _selectWorkoutPath = this.As<WorkoutModel>()
                .Show<WorkoutViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel(m => m);

            _selectWorkoutRecordPath = this.As<WorkoutRecordModel>()
                .Show<WorkoutRecordViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel(m => m);
        }

        /// <summary>
        /// Resolved through GetDependency on every access; it is not cached.
        /// </summary>
        public ShellViewModel ShellViewModel => GetDependency<ShellViewModel>();

        /// <summary>
        /// Fades the shell back in only for a minimal-mode ride, matching the fade-out done before
        /// navigating.
        /// </summary>
        async Task OnNavigatedToRide(RideViewModel viewModel)
        {
            if (RideViewMode.Minimal == viewModel.Mode)
            {
                await ShellViewModel.FadeIn.Execute();
            }
        }

        /// <summary>
        /// The shell is faded out and marked minimal before the ride view is shown. This happens
        /// only if a current ride exists and its mode is Minimal.
        /// </summary>
        async Task OnNavigatingToRide(MacOsCalendarViewModel viewModel)
        {
            if (RideModelCache.Current?.Mode == RideViewMode.Minimal)
            {
                await ShellViewModel.FadeOut.Execute();
                ShellViewModel.IsMinimal = true;
            }
        }

        public Task SelectAsync(MacOsCalendarViewModel viewModel, object item)
        {
            // The explicit cast throws InvalidCastException if the item is not a
            // MacOsCalendarItemModel.
            var model = ((MacOsCalendarItemModel) item);

            if (model.Content is WorkoutModel workout)
            {
                return _selectWorkoutPath.Invoke(viewModel, workout);
            }

            if (model.Content is WorkoutRecordModel record)
            {
                return SelectAsync(viewModel, record);
            }
            
            if (model.Content is Annotation annotation)
            {
                return _selectAnnotation.Invoke(viewModel, annotation);
            }

            if (model.Content is CalendarPlannedActivityData activity)
            {
                return _selectPlannedActivity.Invoke(viewModel, activity);
            }

            // Content of any other type navigates nowhere and returns an already completed task.
            return Task.FromResult(false);
        }

        public Task SelectAsync(MacOsCalendarViewModel viewModel, WorkoutRecordModel model)
        {
            // Comparing the same record alone is not enough: the player must also have started. A
            // cached ride for that record that never started falls through to the record modal.
            // With no current ride, IsStarted becomes false.
            if (RideModelCache.Current?.Player.WorkoutRecord == model.WorkoutRecord &&
                (RideModelCache.Current?.Player.IsStarted ?? false))
            {
                RideModelCache.Current.Player.AllowAutoStart = true;

                return _returnToRidePath.Invoke(viewModel, model);
            }

            return _selectWorkoutRecordPath.Invoke(viewModel, model);
        }
    }

    static class NavigatesToRideExtensions
    {
        /// <summary>
        /// Returns true only for a video workout whose video path is blank, or whose file is not
        /// found in the module's FileStore. A non-video workout gives false.
        /// </summary>
        public static bool RequiresVideoSelection(this INavigatesToRide module, IWorkoutModel model)
        {
            var path = model.MemberWorkoutModel.VideoPath;

            return model.IsVideo && (string.IsNullOrWhiteSpace(path) || !module.FileStore.FileExists(new CustomFileId(path)));
        }
    }
}
