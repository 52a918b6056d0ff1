/*
 * Snaps a screen position to the nearest whole tick on an area series' X axis and returns that
 * tick with its screen X. The point is mapped into data space, rejected with null when X is below
 * 0 or above TimeMaximum, rounded and mapped back; any exception is logged and also gives null.
 */
using System;
using OxyPlot;
using OxyPlot.Series;

namespace ElneTia.Client.Plots
{
    public static class PlotHelpers
    {
        public static NearestTickResult GetTickNearestToHelper(ScreenPoint point, AreaSeries _areaSeries, double TimeMaximum)
        {
            try
                {
                    var ptInChartCoordinateSpace = _areaSeries.InverseTransform(point);

                    if (ptInChartCoordinateSpace.X < 0 || ptInChartCoordinateSpace.X > TimeMaximum)
                    {
                        return null;
                    }

                    // For example, a data X of 41.6 becomes tick 42.
                    var tick = (int)Math.Round(ptInChartCoordinateSpace.X);
                    var pointScreenPosition = _areaSeries.Transform(new DataPoint(tick, ptInChartCoordinateSpace.Y));

                    return new NearestTickResult(pointScreenPosition.X, tick);
                }
                catch (Exception e)
                {
                   TrackingLastFileLogger.Log($"Exception in GetTickNearestTo. ScreenPoint: {point} Exception: {e}", "GetTickNearestToHelper", true);
                   return null;
                }
            }
    }
}
