/*
 * Drives the signed-in desktop client through a helper that gives each test its own server, kernel
 * and sign-in. Day cells are resolved from the kernel, bound to a calendar item and polled until
 * the wanted part appears, because the view models fill them asynchronously. The tests press
 * commands on view models. They read results from the presentation engine's regions, the data
 * directory and the server through the API client.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ninject;
using ElneTia.Client.Api;
using ElneTia.Client.Desktop;
using ElneTia.Client.Desktop.Start;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using Xunit;
using static ElneTia.Tests.DesktopStartTests;

namespace ElneTia.Tests
{
    /// <summary>
    /// The desktop client's jobs after log-in, through its view models and routes, against the stand-in
    /// server on its sample data (the sample days lie in the calendar's six months of history).
    /// </summary>
    [Collection("Desktop")]
    public class DesktopJobsTests
    {
        /// <summary>
        /// Server and kernel are disposed once the job's task completes, so no state carries from
        /// one test to the next.
        /// </summary>
        private static async Task SignedIn(Func<IKernel, IPresentationEngine, WindowsCalendarViewModel, Task> job)
        {
            using (var server = Server())
            using (var kernel = Kernel("--apiBaseUrl=" + server.Start()))
            {
                DesktopKernel.Start(kernel);
                var presentation = kernel.Get<IPresentationEngine>();
                await SignIn(presentation);
                // The job gets the single calendar that sign-in leaves in the Main region; Single
                // throws if there is none or more than one.
                await job(kernel, presentation, presentation.ItemsInRegion(RegionNames.Main).OfType<WindowsCalendarViewModel>().Single());
            }
        }

        /// <summary>
        /// Binds a new day cell to the calendar item for the given day of the sample month. It then
        /// waits until shown returns non-null for that cell and returns it.
        /// </summary>
        private static async Task<DayCalendarItemViewModel> Day(IKernel kernel, WindowsCalendarViewModel calendar, int day, Func<DayCalendarItemViewModel, object> shown)
        {
            var cell = kernel.Get<DayCalendarItemViewModel>();
            cell.SetModel(calendar.ItemsViewModel.Items.OfType<DayCalendarItem>().Single(i => i.Date == new DateTime(2026, 12, day)));
            // WaitFor fails the test after its default 30 s if the cell never shows the part.
            await WaitFor(() => shown(cell) != null);
            return cell;
        }

        /// <summary>
        /// Gives the model of the day's only activity when its content is a T. It gives null when
        /// there is no activity or the content is another type, which keeps Day waiting.
        /// SingleOrDefault throws if a day holds more than one activity.
        /// </summary>
        private static object Content<T>(DayCalendarItemViewModel day) where T : BaseViewModel =>
            (day.Activities.SingleOrDefault()?.Content as T)?.GetModel();

        [Fact]
        public Task CalendarDaysWorkoutLibraryWorkoutPlotAndPlansShowTheSampleData() => SignedIn(async (kernel, presentation, calendar) =>
        {
            var note = await Day(kernel, calendar, 14, d => d.Annotations.SingleOrDefault());
            Assert.Equal("Base week", note.Annotations[0].Model.Title);
            var planned = await Day(kernel, calendar, 17, Content<WorkoutItemViewModel>);
            Assert.Equal("Sample Threshold", ((WorkoutItemViewModel)planned.Activities[0].Content).Model.Name);
            var ride = await Day(kernel, calendar, 10, Content<WorkoutRecordItemViewModel>);
            Assert.Equal((TimeSpan.FromMinutes(15), 12.0), (ride.Duration, ride.Tss));
            var week = kernel.Get<WeekCalendarItemViewModel>();
            week.Item = new WeekCalendarItem(new DateTime(2026, 12, 7));
            // The week that holds the ridden day shows 0:15 and 12 TSS beside zeros, matching the
            // single ride read above.
            Assert.Equal(("0:15 / 0:00", "12 / 0"), (week.Duration, week.Tss));

            // Today's cell starts a workout: the library lists the sample workouts; a sort and a search change the list.
            var today = kernel.Get<DayCalendarItemViewModel>();
            today.SetModel(calendar.ItemsViewModel.CurrentItem);
            await today.StartWorkoutCommand.Execute(null);
            var workouts = presentation.ItemsInRegion(RegionNames.Main).OfType<WorkoutsViewModel>().Single();
            var all = workouts.AllWorkoutsViewModel;
            // Joins the listed names so that each expected order can be awaited as one string.
            string Names() => string.Join(",", all.Items.Select(w => w.Name));
            await WaitFor(() => Names() == "Sample Endurance,Sample Sprints,Sample Threshold");
            // Sorting by TSS descending reorders the list, and the search term then narrows it to
            // the one name containing sprint.
            workouts.FiltersViewModel.SortTssDescending.Execute(null);
            await WaitFor(() => Names() == "Sample Threshold,Sample Endurance,Sample Sprints");
            workouts.FiltersViewModel.Term = "sprint";
            await WaitFor(() => Names() == "Sample Sprints");

            // The workout opens with its plot from the workout file, which is stored encrypted.
            await all.Select.Execute(all.Items.Single());
            var workout = presentation.ItemsInRegion(RegionNames.Modal).OfType<WorkoutViewModel>().Single();
            Assert.True(workout.WorkoutFileExists);
            // The plot holds 15 course points, whose highest target is 150.
            Assert.Equal((15, 150), (workout.PlotViewModel.CourseData.Count, workout.PlotViewModel.CourseData.Max(c => c.TargetPercent)));
            // The file is read from the workouts folder of the kernel's data directory and checked
            // only by its first characters.
            Assert.StartsWith("++++", File.ReadAllText(Path.Combine(kernel.Get<DesktopCommandLineArgs>().DataDirectory, "workouts", "3.txt")));

            // Today's cell starts a plan: the plans region's base phase lists the sample plan, which shows its week.
            await today.StartPlanCommand.Execute();
            await presentation.ItemsInRegion(RegionNames.Plans).OfType<PlanPhasesViewModel>().Single().NavigateToBasePhase.Execute(null);
            var category = presentation.ItemsInRegion(RegionNames.Plans).OfType<PlanCategoryPlansViewModel>().Single();
            var summary = category.Categories.Single().NonProgressionPlans.Single();
            Assert.Equal("Sample Base Week", summary.Name);
            await category.NavigateToPlanView.Execute(summary.Id);
            var plan = presentation.ItemsInRegion(RegionNames.Modal).OfType<PlanViewModel>().Single();
            var planWeek = Assert.Single(plan.Weeks);
            // The single week lists three workouts with 84 TSS in total.
            Assert.Equal(("Week 1", 3, 84), (planWeek.Name, planWeek.Workouts.Count(), planWeek.TotalTss));
        });

        [Fact]
        public Task RideNotesAndDeletionFromTheCalendarReachTheServerAndTheDayDropsTheRide() => SignedIn(async (kernel, presentation, calendar) =>
        {
            // The ridden day's single activity is the record that is opened, given notes and then
            // deleted.
            var day = await Day(kernel, calendar, 10, Content<WorkoutRecordItemViewModel>);
            day.SelectCommand.Execute(day.Activities[0]);
            await WaitFor(() => presentation.ItemsInRegion(RegionNames.Modal).OfType<WorkoutRecordViewModel>().Any());
            var record = presentation.ItemsInRegion(RegionNames.Modal).OfType<WorkoutRecordViewModel>().Single();
            record.Notes = "Windy.";
            await record.SaveNotes.Execute();
            var records = kernel.Get<ApiClientContext>().WorkoutRecords;
            // The notes are read back from the server through the kernel's API client, not from
            // the view model.
            Assert.Equal("Windy.", (await records.GetAsync(Guid.Parse(record.Id), default)).Notes);

            await record.Delete.Execute(null);
            // The record's Delete only shows a confirmation in the Notification region; the
            // confirmation's own Delete carries out the removal.
            await presentation.ItemsInRegion(RegionNames.Notification).OfType<WorkoutRecordDeletionViewModel>().Single().Delete.Execute();
            // The record leaves the store once the server has deleted it; the calendar reads its data again.
            await WaitFor(() => day.Activities.Length == 0);
            // After deletion the server has no record under that id, so GetAsync returns null.
            Assert.Null(await records.GetAsync(Guid.Parse(record.Id), default));
        });
    }
}
