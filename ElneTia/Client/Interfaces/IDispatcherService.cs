/*
 * Runs actions through Invoke or by posting them to the main thread.
 */
using System;

namespace ElneTia.Client.Interfaces
{
    public interface IDispatcherService
    {
        void Invoke(Action action);
        void BeginInvokeOnMainThread(Action action);
    }
}
