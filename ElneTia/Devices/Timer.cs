/*
 * Timer on an Rx scheduler: Start schedules the callback after dueTime, and with a positive period
 * each run schedules the next. Dispose cancels the token, so a run firing afterwards skips the
 * callback and ends the chain.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace ElneTia.Devices
{
    public sealed class Timer : CancellationTokenSource, IDisposable
    {
        private readonly TimeSpan _dueTime;
        private readonly TimeSpan _period;
        private readonly IScheduler _scheduler;
        private IDisposable _scheduledCall;
        private TimerCallback _callback;

        public Timer(IScheduler scheduler, TimerCallback callback, TimeSpan dueTime, TimeSpan? period = null)
        {
            _callback = callback;
            _dueTime = dueTime;
            _period = period ?? TimeSpan.FromMilliseconds(0);
            _scheduler = scheduler;
        }

        public void Start(object state = null)
        {
            _scheduledCall = _scheduler.Schedule(new Tuple<TimerCallback, object>(_callback, state) ,_dueTime, Action);
        }

        private IDisposable Action(IScheduler scheduler, Tuple<TimerCallback, object> tuple)
        {
            if (base.IsCancellationRequested)
            {
                return this;
            }

            tuple.Item1(tuple.Item2);

            if (_period.TotalMilliseconds > 0)
            {
                // The next run counts from the callback's end, so a 1 s period and a 200 ms
                // callback start runs about 1.2 s apart.
                _scheduledCall = _scheduler.Schedule(new Tuple<TimerCallback, object>(tuple.Item1, tuple.Item2), _period, Action);
            }

            return this;
        }

        /// <summary>
        /// Hides the base Dispose; IDisposable calls reach this method, but a call through a
        /// CancellationTokenSource reference runs the base one instead.
        /// </summary>
        public new void Dispose()
        {
            _scheduledCall?.Dispose();
            Cancel();
            _callback = null;
        }
    }
}
