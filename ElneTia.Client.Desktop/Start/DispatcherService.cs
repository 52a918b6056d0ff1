using System;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF dispatcher of the window's thread: one event-loop thread is the UI
    /// thread, and its scheduler is the main-thread scheduler. The thread is a background one and
    /// ends with the program.
    /// </summary>
    public class DispatcherService : IDispatcherService, ISchedulerProvider
    {
        private readonly EventLoopScheduler _scheduler;
        private Thread _thread;

        public DispatcherService()
        {
            _scheduler = new EventLoopScheduler(start => _thread = new Thread(start) {IsBackground = true, Name = "UI"});
        }

        public IScheduler Default => TaskPoolScheduler.Default;

        public IScheduler MainThreadScheduler => _scheduler;

        /// <summary>
        /// Runs the action on the UI thread and waits for it; its exception is rethrown here.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _scheduler.Schedule(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exception)
                    {
                        error = exception;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public void BeginInvokeOnMainThread(Action action) => _scheduler.Schedule(action);
    }
}
