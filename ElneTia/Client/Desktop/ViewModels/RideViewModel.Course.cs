using System;
using System.Linq;
using ElneTia.Client.Interfaces;
using ReactiveUI;

namespace ElneTia.Client.Desktop.ViewModels
{
    public partial class RideViewModel
    {
        /// <summary>
        /// Each course gets fresh charts sized to its length, with the workout data so far copied
        /// in so they resume mid-ride: the main chart, and the two side charts of the video mode.
        /// </summary>
        private void OnCurrentCourseChanged(WorkoutCourseData course)
        {
            PlotViewModel = CreatePlot(course, 12);
            PlotViewModelLeft = CreatePlot(course, 9);
            PlotViewModelRight = CreatePlot(course, 9);
        }

        private PlotViewModel CreatePlot(WorkoutCourseData course, int fontSize)
        {
            var plotViewModel = new PlotViewModel
            {
                TimeMinimum = 0,
                TimeMaximum = course.TotalTicks,
                TimeAbsoluteMinimum = 0,
                TimeAbsoluteMaximum = course.TotalTicks,
                PowerMinimum = 0,
                PowerMaximum = Model.Player.FtpFor.FtpAxisMaximum(),
                FtpFor = Model.Player.FtpFor,
                FontSize = fontSize,
                FollowCurrentTicks = true,
                HighlightCompleted = false,
                CurrentPositionAnnotation = true,
                AllowChangingTime = true,
                CourseData = course.CourseData.Select(cd => new PlotCourseData(cd.Seconds, cd.FtpPercent)).ToArray(),
                Data = Model.Player.WorkoutData?.ToList()
            };
            plotViewModel.Initialize(false);
            // A safe jump on the chart and Rewind move the player at once; a jump that would drop
            // ridden samples asks first.
            plotViewModel.TimeChangedRequested.Subscribe(Model.Player.ChangeTicks);
            plotViewModel.DestructiveTimeChangeRequested.Subscribe(targetTick => ShowDataLossWarning.ExecuteCommand(targetTick));
            return plotViewModel;
        }
    }
}
