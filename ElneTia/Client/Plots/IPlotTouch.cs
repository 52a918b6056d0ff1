/*
 * Touch and mouse events raised on a plot model, plus a mapping from a screen point to the nearest
 * tick.
 */
using System;
using OxyPlot;

namespace ElneTia.Client.Plots
{
    public interface IPlotTouch
    {
        event EventHandler<OxyTouchEventArgs> PlotModelTouchStarted;
        event EventHandler<OxyTouchEventArgs> PlotModelTouchCompleted;
        event EventHandler<OxyTouchEventArgs> PlotModelTouchDelta;
        event EventHandler<OxyMouseEventArgs> PlotModelMouseEnter;
        event EventHandler<OxyMouseEventArgs> PlotModelMouseMove;
        event EventHandler<OxyMouseEventArgs> PlotModelMouseLeave;

        /// <summary>
        /// Returns a NearestTickResult, so a touch or mouse position can be turned into a workout
        /// tick.
        /// </summary>
        NearestTickResult GetTickNearestTo(ScreenPoint point);
    }
}
