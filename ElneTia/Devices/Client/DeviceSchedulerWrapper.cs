/*
 * Provides schedulers for device code. A task pool scheduler is injected, or
 * TaskPoolScheduler.Default is used through Create. One event loop is shared per wrapper instance.
 * A fresh event loop is made on every request, and the main thread scheduler comes from
 * ReactiveUI.
 */
using System;
using System.Reactive.Concurrency;
using ReactiveUI;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.Client
{
    public class DeviceSchedulerWrapper : IDeviceScheduler
    {
        private readonly IScheduler _internalTaskPoolScheduler;
        protected readonly IScheduler _sharedEventPoolScheduler;
        public static DeviceSchedulerWrapper Create()
        {
            return new DeviceSchedulerWrapper(TaskPoolScheduler.Default);
        }
        public DeviceSchedulerWrapper(IScheduler internalTaskPoolScheduler)
        {
            _internalTaskPoolScheduler = internalTaskPoolScheduler;
            // EventLoopScheduler runs its work on one dedicated thread, so work queued here across
            // callers runs in order.
            _sharedEventPoolScheduler = new EventLoopScheduler();
        }

        /// <summary>
        /// Time comes from the injected scheduler, so a test scheduler can control it.
        /// </summary>
        public DateTimeOffset Now => _internalTaskPoolScheduler.Now;

        public IScheduler GetTaskPoolScheduler()
        {
            return _internalTaskPoolScheduler;
        }
        
        public IScheduler GetSharedEventLooperScheduler()
        {
            return _sharedEventPoolScheduler;
        }

        public IScheduler GetEventLoopScheduler()
        {
            // Each call creates a new EventLoopScheduler with its own thread, not shared with
            // other callers.
            return new EventLoopScheduler();
        }

        public IScheduler GetMainThreadScheduler()
        {
            return RxApp.MainThreadScheduler;
        }
    }
}
