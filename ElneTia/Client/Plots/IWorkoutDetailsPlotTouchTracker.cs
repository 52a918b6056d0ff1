using System;
using ElneTia.Client.Plots;

namespace ElneTia.Client.Plots
{
    /// <summary>
    /// Display the data for the tick currently underneath the user's finger
    /// </summary>
    public interface IWorkoutDetailsPlotTouchTracker
    {
        /// <summary>
        /// Hides the touch tracker.
        /// </summary>
        void Hide();

        /// <summary>
        /// Shows the touch tracker.
        /// </summary>
        void Show();

        /// <summary>
        /// Retrieve and display summary information about the touched tick.
        /// </summary>
        /// <param name="touchedTick"></param>
        void UpdatePositionForTouchedTick(NearestTickResult touchedTick);

        /// <summary>
        /// Formatted text for the touched tick, set by UpdatePositionForTouchedTick.
        /// </summary>
        String Time { get; set; }

        String IntervalDuration { get; set; }

        String TargetFtpPercent { get; set; }

        String TargetWatts { get; set; }
    }
}
