/*
 * A course point pairing a tick with a target percentage, turned into a plot point.
 */
using OxyPlot;

namespace ElneTia.Client.Plots
{
public struct PlotCourseData
{
    public readonly int Ticks;
    
    public readonly int TargetPercent;

    public PlotCourseData(int ticks, int targetPercent)
    {
        this = new PlotCourseData();
        Ticks = ticks;
        TargetPercent = targetPercent;
    }

    public DataPoint GetCurrentDataPoint(int ftp, int intensity)
    {
        // The product is formed in int before the cast; TargetPercent 75, ftp 200, intensity 100
        // give 1,500,000 / 10000 = 150 at X = Ticks.
        return new DataPoint(Ticks, (double) (TargetPercent * ftp * intensity) / 10000);
    }
}
}
