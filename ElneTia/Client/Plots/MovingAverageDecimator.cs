/*
 * Smooths screen points with a moving average of Y, then reduces them to one point per rounded
 * pixel X by taking the median; Decimate builds the averaged list and passes it to MedianGroupByX,
 * which appends to output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;

namespace ElneTia.Client.Plots
{
public class MovingAverageDecimator
{
    //since it's a moving average, you should be able to change this on the fly and just recalculate the average - it doesn't even have to be an odd number,
    //just some integer > 1
    public static int WindowSize = 10;
    
    public static void Decimate(List<ScreenPoint> input, List<ScreenPoint> output)
    {
        if (input == null || input.Count == 0)
        {
            return;
        }

        var averageds = new List<ScreenPoint>();

        var window = new Queue<double>(WindowSize);
        // The window starts full of copies of the first Y, so early averages lean toward it: with
        // size 10, first Y 100 and second Y 200, the second average is (9 × 100 + 200) / 10 = 110.
        for (var i = 0; i < WindowSize; i++)
        {
            window.Enqueue(input[0].Y);
        }

        foreach (var pt in input)
        {
            var x = Math.Round(pt.X);
            window.Enqueue(pt.Y);

            if (window.Count > WindowSize)
            {
                window.Dequeue();
            }

            var average = 0d;

            if (window.Count != 0)
            {
                average = window.Sum(Y => Y) / window.Count;
            }

            averageds.Add(new ScreenPoint(x, average)); 
        }

       MedianGroupByX(averageds, output);
    }


    public static void MedianGroupByX(List<ScreenPoint> input, List<ScreenPoint> output)
    {
        foreach (var keyPair in input.GroupBy(x => x.X).Select(g => new { key = g.Key, count = g.Count()}))
        {
            // Each X's points are sorted by Y for the median, and groups are emitted in the order
            // their X first appears.
            var orderedSlice = input.Where(g => g.X == keyPair.key).OrderBy(g=> g.Y);

            double median = 0;
            
            // An even count averages the two middle values: Y 3, 5, 8, 10 give (5 + 8) / 2 = 6.5,
            // which Math.Round turns into 6 by rounding half to even.
            if (orderedSlice.Count() % 2 == 0)
            {
                var midpoint = (orderedSlice.Count()/2) - 1;
                median = (orderedSlice.ElementAt(midpoint).Y + orderedSlice.ElementAt(midpoint + 1).Y) / 2;
            }
            else
            {
                var midpoint = ((orderedSlice.Count() + 1)/2) - 1;
                median = orderedSlice.ElementAt(midpoint).Y;
            }

           output.Add(new ScreenPoint(keyPair.key, Math.Round(median)));
        }
    }
}
}
