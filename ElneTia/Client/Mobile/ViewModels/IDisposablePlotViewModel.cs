/*
 * Disposable holder of an OxyPlot model, with a stream that signals when the plot needs a reset.
 */
using System;
using System.Reactive;
using OxyPlot;

namespace ElneTia.Client.Mobile.ViewModels
{
    public interface IDisposablePlotViewModel : IDisposable
    {
        PlotModel PlotModel { get; }
        IObservable<Unit> PlotNeedsReset { get; }
    }
}
