/*
 * Full plot view model contract. It joins touch handling and the slim PlotModel access with
 * settable time and power ranges, styling, visibility switches, and course and workout data. It
 * adds operations to feed data, zoom, place the position line and drop data past a tick.
 */
using OxyPlot;
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Plots
{
    public interface IPlotViewModel : IPlotTouch, IPlotViewModelSlim
    {
        OxyColor AreaFillColor { get; set; }
        double ProgessBarThickness { get; set; }
        double FtpLineThickness { get; set; }
        /// <summary>
        /// The visible time range and the absolute time bounds are separate pairs of doubles.
        /// </summary>
        double TimeMinimum { get; set; }
        double TimeMaximum { get; set; }
        double TimeAbsoluteMinimum { get; set; }
        double TimeAbsoluteMaximum { get; set; }
        double PowerMinimum { get; set; }
        double PowerMaximum { get; set; }
        double MinimumRange { get; set; }
        FtpPolicy FtpFor { get; set; }
        int FontSize { get; set; }
        bool FollowCurrentTicks { get; set; }
        bool HighlightCompleted { get; set; }
        bool CurrentPositionAnnotation { get; set; }
        bool IsPanEnabled { get; set; }
        bool IsZoomEnabled { get; set; }
        bool DisableInternalIntensityListener { get; set; }
        bool ShowCadence { get; set; }
        bool ShowPowerGridLines { get; set; }
        bool ShowFtpLabel { get; set; }
        bool ShowAxisLabelText { get; set; }
        bool ShowPlotMargins { get; set; }
        OxyColor BackgroundColor { get; set; }
        ICollection<PlotCourseData> CourseData { get; set; }
        /// <summary>
        /// Data is a mutable list of IWorkoutData, and AddNextData supplies one item at a time.
        /// </summary>
        IList<IWorkoutData> Data { get; set; }
        /// <summary>
        ///     Set to Intensity.None (or zero) for no intensity
        /// </summary>
        int Intensity { get; set; }

        /// <summary>
        /// isForServer defaults to false when it is omitted.
        /// </summary>
        void Initialize(bool isForServer = false);
        void AddNextData(IWorkoutData workoutData);
        void ZoomInterval(IIntervalData intervalData, bool animate);
        /// <summary>
        /// Zoom takes start and end as int ticks, while the range properties are doubles.
        /// </summary>
        void Zoom(int start, int end, bool animate);
        /// <summary>
        /// Returns a nullable ScreenPoint, so callers must handle a tick that has no screen
        /// position.
        /// </summary>
        ScreenPoint? GetScreenPointForTick(int tick);
        void DisplayInterval(ICourseData[] courseData, IIntervalData interval);

        /// <summary>
        /// Moves the Indicator line to the given tick
        /// </summary>
        /// <param name="ticks"></param>
        void MoveCurrentPositionLineToTick(int ticks);

        /// <summary>
        /// Clear any data fed into the plot after the given tick
        /// </summary>
        /// <param name="tick"></param>
        void ForgetDataAfterTick(int tick);
    }
}
