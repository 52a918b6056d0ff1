/*
 * Times scheduled work on an inner Rx scheduler but runs the work itself through a dispatch
 * delegate. Each Schedule overload gives the inner scheduler a callback that, when due, posts the
 * user action to the delegate and returns a disposable that either cancels a still-queued action
 * or disposes what the action returned.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace ElneTia.Devices
{
    public class DispatchQueueSchedulerAdapter : IScheduler
    {
        private readonly IScheduler _scheduler;
        private readonly Action<Action> _dispatchQueue;

        public DispatchQueueSchedulerAdapter(IScheduler scheduler, Action<Action> dispatchQueue)
        {
            _scheduler = scheduler;
            _dispatchQueue = dispatchQueue;
        }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            // The action receives this adapter rather than the inner scheduler, so anything it
            // reschedules is dispatched the same way.
            return _scheduler.Schedule(state, (_, innerState) => RunInDispatcherAndWrapDispose(() => action(this, innerState)));
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return _scheduler.Schedule(state, dueTime, (_, innerState) => RunInDispatcherAndWrapDispose(() => action(this, innerState)));
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return _scheduler.Schedule(state, dueTime, (_, innerState) => RunInDispatcherAndWrapDispose(() => action(this, innerState)));
        }

        public DateTimeOffset Now
        {
            get
            {
                return _scheduler.Now;
            }
        }

        private IDisposable RunInDispatcherAndWrapDispose(Func<IDisposable> action)
        {
            bool wasDisposed = false;
            IDisposable wrappedDisposable = null;
            _dispatchQueue(() =>
            {
                // The lock is on the adapter, shared by every pending call, while the flags it
                // guards belong to this call only.
                lock (this)
                {
                    if (wasDisposed) return;
                }

                // The action runs outside the lock, so disposal may happen while it runs.
                var disposable = action();

                lock (this)
                {
                    if (wasDisposed == false)
                    {
                        wrappedDisposable = disposable;
                        disposable = null;
                    }
                }

                // Disposal arrived while the action ran, so its result is disposed at once instead
                // of being kept.
                if (disposable != null)
                    disposable.Dispose();
            });

            return Disposable.Create(() =>
            {
                IDisposable disposable = null;

                lock (this)
                {
                    wasDisposed = true;
                    disposable = wrappedDisposable;
                    wrappedDisposable = null;
                }

                if (disposable != null)
                    disposable.Dispose();
            });
        }
    }
}
