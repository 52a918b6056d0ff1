/*
 * Thins screen points to two per run of neighbouring pixel columns: Decimate rounds each point to
 * whole pixels, extends the current run while the rounded X is the run's start X or the next
 * column, and hands each finished run to AddVerticalPoints.
 */
using System;
using System.Collections.Generic;
using OxyPlot;

namespace ElneTia.Client.Plots
{
public class FastDecimator
{
    public static void Decimate(List<ScreenPoint> input, List<ScreenPoint> output)
    {
        if (input == null || input.Count == 0)
        {
            return;
        }

        ScreenPoint lastPt = input[0];
        double curX = Math.Round(lastPt.X);
        double firstY = Math.Round(lastPt.Y);
        double lastY = firstY;

        for (int i = 1; i < input.Count; i++)
        {
            lastPt = input[i];
            double ptX = Math.Round(lastPt.X);
            double ptY = Math.Round(lastPt.Y);

            // The start X is not advanced inside a run, so a run spans at most two columns;
            // rounded X values 10, 11, 11, 13 give one run at 10 and another at 13.
            if (ptX != curX && ptX != curX + 1)
            {
                // draw a vertical line for what we've got
                AddVerticalPoints(output, curX, firstY, lastY);

                // start a new vertical line
                firstY = lastY = ptY;
                curX = ptX;
            }
            else
            {
                lastY = ptY;
            }
        }

        // process the last range
        AddVerticalPoints(output, curX, firstY, lastY);
    }

    private static void AddVerticalPoints(List<ScreenPoint> result, double x, double firstY, double lastY)
    {
            // Output is appended to, not cleared, and a single input point still yields two
            // points, (x, y) and (x + 1, y).
            result.Add(new ScreenPoint(x, firstY));
            result.Add(new ScreenPoint(x + 1, lastY));
    }
}
}
