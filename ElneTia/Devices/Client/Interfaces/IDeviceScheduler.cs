/*
 * Supplies the current time and four Rx IScheduler getters: task pool, shared event looper, event
 * loop and main thread.
 */
using System;
using System.Reactive.Concurrency;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceScheduler
    {
        DateTimeOffset Now { get; }
        
        IScheduler GetTaskPoolScheduler();

        IScheduler GetSharedEventLooperScheduler();

        IScheduler GetEventLoopScheduler();

        IScheduler GetMainThreadScheduler();
    }
}
