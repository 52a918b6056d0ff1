/*
 * Minimal plot contract: the OxyPlot model and a call to invalidate it.
 */
using OxyPlot;

namespace ElneTia.Client.Plots
{
    public interface IPlotViewModelSlim
    {
        PlotModel PlotModel { get; }

        void InvalidatePlot(bool v);
    }
}
