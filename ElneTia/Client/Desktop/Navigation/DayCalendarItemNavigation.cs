/*
 * Builds one navigation path per destination in the constructor, and the public methods pick a
 * path from the kind of calendar entry chosen. SelectAsync(object) sorts annotations, workouts,
 * workout records and planned activities. A workout record goes back to the running ride only when
 * the cached ride's player holds that same record and has started; otherwise it opens in the modal
 * region. Going back to the ride fades the shell out beforehand and in afterwards when minimal
 * mode is involved. A planned activity shows a prompt and opens a web page through IUrlService
 * only when the blue button is chosen.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ReactiveUI;
using Splat;
using ElneTia.Client.Calendar;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class DayCalendarItemNavigation : NavigationModule<DayCalendarItemViewModel>
    {
        private readonly IPathInvokable<DayCalendarItemViewModel, Unit> _plansPath;
        private readonly IPathInvokable<DayCalendarItemViewModel, WorkoutRecordModel> _returnToRide;
        private readonly IPathInvokable<DayCalendarItemViewModel, Annotation> _selectAnnotation;
        private readonly IPathInvokable<DayCalendarItemViewModel, WorkoutModel> _selectWorkout;
        private readonly IPathInvokable<DayCalendarItemViewModel, WorkoutRecordModel> _selectWorkoutRecord;
        private readonly IPathInvokable<DayCalendarItemViewModel, Unit> _startWorkoutPath;

        public DayCalendarItemNavigation(IAccessor accessor) : base(accessor)
        {
            _plansPath = As()
                .Show<PlansRegionViewModel>()
                .In(RegionNames.Main)
                .ReuseIfExists(true)
                .WithModel(model => model);

            // The model comes from RideModelCache.Current, not from the record passed in, so the
            // ride view is fed the cached ride state. OnNavigatingToRide runs before the view is
            // shown and OnNavigatedToRide after it.
            _returnToRide = this.As<WorkoutRecordModel>()
                .OnNavigatingAwait(OnNavigatingToRide)
                .Show<RideViewModel>()
                .In(RegionNames.Ride)
                .ReuseIfExists(true)
                .WithModel(() => RideModelCache.Current)
                .OnNavigatedAwait((_, targetViewModel) => OnNavigatedToRide(targetViewModel));

            _selectAnnotation = this.As<Annotation>()
                .Show<ViewModels.AnnotationViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel(model => model);

            // The target gets a new empty object as its model, so nothing from the caller is
            // passed on.
            _startWorkoutPath = As()
                .Show<WorkoutsViewModel>()
                .In(RegionNames.Main)
                .ReuseIfExists(true)
                .WithModel(() => new object());

            _selectWorkout = this.As<WorkoutModel>()
                .Show<WorkoutViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel(model => model);

            _selectWorkoutRecord = this.As<WorkoutRecordModel>()
                .Show<WorkoutRecordViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel(model => model);
        }

        public ShellViewModel ShellViewModel => this.GetDependency<ShellViewModel>();

        private async Task OnNavigatedToRide(RideViewModel viewModel)
        {
            // Fades the shell back in only when the ride view is in minimal mode, matching the
            // fade-out in OnNavigatingToRide.
            if (RideViewMode.Minimal == viewModel.Mode)
            {
                await ShellViewModel.FadeIn.Execute();
            }
        }

        private async Task OnNavigatingToRide(DayCalendarItemViewModel viewModel)
        {
            // With no cached ride the null-conditional yields null, which is not Minimal, so
            // nothing happens. Otherwise the shell fades out and IsMinimal is cleared before the
            // ride is shown.
            if (RideModelCache.Current?.Mode == RideViewMode.Minimal)
            {
                await ShellViewModel.FadeOut.Execute();
                ShellViewModel.IsMinimal = false;
            }
        }

        public Task ShowPlansAsync(DayCalendarItemViewModel viewModel)
        {
            return _plansPath.Invoke(viewModel, Unit.Default);
        }

        public Task StartWorkoutAsync(DayCalendarItemViewModel viewModel)
        {
            return _startWorkoutPath.Invoke(viewModel, Unit.Default);
        }

        public Task SelectAsync(DayCalendarItemViewModel viewModel, object itemViewModel)
        {
            // Checks run in order. Any other item type, or an activity whose content matches none
            // of the three cases, falls through to a completed Task<bool> of false, so the caller
            // awaits without navigating.
            if (itemViewModel is AnnotationItemViewModel annotation)
            {
                return _selectAnnotation.Invoke(viewModel, annotation.Model);
            }

            if (itemViewModel is ActivityItemViewModel activity)
            {
                if (activity.Content is WorkoutItemViewModel workout)
                {
                    return _selectWorkout.Invoke(viewModel, workout.Model);
                }

                if (activity.Content is WorkoutRecordItemViewModel workoutRecord)
                {
                    return SelectAsync(viewModel, workoutRecord.Model);
                }

                if (activity.Content is PlannedActivityItemViewModel presetActivity)
                {
                    return SelectPlannedActivityAsync(viewModel, presetActivity.Model);
                }
            }

            return Task.FromResult(false);
        }

        public Task SelectAsync(DayCalendarItemViewModel viewModel, WorkoutRecordModel model)
        {
            if (RideModelCache.Current?.Player.WorkoutRecord == model.WorkoutRecord)
            {
                if (RideModelCache.Current?.Player.IsStarted == true)
                {
                    // AllowAutoStart is set before navigating back to the ride. A record that does
                    // not match, or a ride that has not started, opens the record view instead.
                    RideModelCache.Current.Player.AllowAutoStart = true;
                    return _returnToRide.Invoke(viewModel, model);
                }
            }

            return _selectWorkoutRecord.Invoke(viewModel, model);
        }

        private async Task SelectPlannedActivityAsync(DayCalendarItemViewModel viewModel, CalendarPlannedActivityData data)
        {
            var model = new PromptModel
            {
                GrayButtonText = "Cancel",
                BlueButtonText = "View",
                Title = "View Activity Online",
                Message = "View this activity at ElneTia.com.",
                Icon = this.GetDependency<IActivityTypeIconProvider>().GetFor(data.Type)
            };

            var result = await PromptAsync(viewModel, model);

            // Cancel, or any result other than Blue, returns without opening anything.
            if (PromptResult.Blue != result)
            {
                return;
            }

            // With a recurrence index, the page for that one occurrence is opened. Without one,
            // the page for the planned activity id is opened. Both use the current member.
            if (data.RecurrenceIndex.HasValue)
            {
                this.GetDependency<IUrlService>().OpenCalendarRecurrence(this.GetDependency<IMemberService>().CurrentMember,
                    data.Id, data.RecurrenceIndex.Value);
            }
            else
            {
                this.GetDependency<IUrlService>().OpenPlannedActivity(this.GetDependency<IMemberService>().CurrentMember, data.Id);
            }
        }
    }
}
