/*
 * Describes a planned course as points on a plot and reduces screen-space polylines before
 * drawing. PlotCourseData holds one step of a course (a tick position and a target percentage) and
 * turns it into a plot point scaled by FTP and intensity. FastDecimator takes screen points in
 * drawing order and collapses each run that spans at most two adjacent pixel columns into two
 * points.
 */
using System;
using System.Collections.Generic;
using OxyPlot;

namespace ElneTia.Client.Desktop.ViewModels
{
    public struct PlotCourseData
    {
        public int Ticks { get; set; }
        public int TargetPercent { get; set; }

        public PlotCourseData(int ticks, int targetPercent)
        {
            Ticks = ticks;
            TargetPercent = targetPercent;
        }

        public DataPoint GetCurrentDataPoint(int ftp, int intensity)
        {
            // The product is computed in int before dividing by 10000.0, since both percentages
            // are out of 100. For example, TargetPercent 80, ftp 250 and intensity 100 give 80 *
            // 250 * 100 / 10000.0 = 200.
            return new DataPoint(Ticks, TargetPercent * ftp * intensity / 10000.0);
        }
    }

    public class FastDecimator
    {
        public static void Decimate(List<ScreenPoint> input, List<ScreenPoint> output)
        {
            // Null or empty input adds nothing to output. Output is only appended to and is never
            // cleared here.
            if (input == null || input.Count == 0)
            {
                return;
            }

            var p = input[0];
            var x0 = Math.Round(p.X);
            var firstY = Math.Round(p.Y);
            var lastY = firstY;
            for (var i = 1; i < input.Count; i++)
            {
                p = input[i];
                var x1 = Math.Round(p.X);
                var y1 = Math.Round(p.Y);
                // x0 stays at the first rounded X of the current run, so a run accepts only points
                // in column x0 or x0+1. For example, rounded Xs 10, 10, 11, 12 form one run at 10,
                // and 12 starts a new run.
                if (x1 != x0 && x1 != x0 + 1)
                {
                    AddVerticalPoints(output, x0, firstY, lastY);
                    firstY = lastY = y1;
                    x0 = x1;
                    continue;
                }

                lastY = y1;
            }

            // Flushes the last run, which the loop never closes itself.
            AddVerticalPoints(output, x0, firstY, lastY);
        }

        private static void AddVerticalPoints(List<ScreenPoint> result, double x, double firstY, double lastY)
        {
            result.Add(new ScreenPoint(x, firstY));
            // Each run becomes a step: its first Y at x and its last Y one pixel to the right.
            result.Add(new ScreenPoint(x + 1, lastY));
        }
    }
}
