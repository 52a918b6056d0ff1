/*
 * Builds ReactiveUI commands that cannot run twice at once. Each call makes its own busy flag and
 * subject, so the guard belongs to one command, and the command can execute only while the
 * caller's condition holds and it is not busy.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// Commands that disable themselves while their task runs and for throttle milliseconds after it,
    /// so a second click during a run (or just after it) does nothing.
    /// </summary>
    public static class DisablingCommand
    {
        public static ReactiveCommand<object, Unit> CreateFromTask(Func<object, Task> execute,
            IObservable<bool> canExecute = null, int throttle = 0)
        {
            return CreateFromTask(async o =>
            {
                await execute(o);
                return Unit.Default;
            }, canExecute, throttle);
        }

        public static ReactiveCommand<object, T> CreateFromTask<T>(Func<object, Task<T>> execute,
            IObservable<bool> canExecute = null, int throttle = 0)
        {
            // Interlocked guard: an invocation that arrives before the disabled state reaches the
            // UI returns default(T) without running the task.
            var busy = 0;
            var isBusy = new BehaviorSubject<bool>(false);
            // With no condition given, only the busy state matters; the subject starts at false,
            // so CombineLatest yields a value at once.
            var canRun = (canExecute ?? Observable.Return(true)).CombineLatest(isBusy, (can, running) => can && !running);

            return ReactiveCommand.CreateFromTask<object, T>(async o =>
            {
                if (Interlocked.CompareExchange(ref busy, 1, 0) != 0)
                    return default;
                isBusy.OnNext(true);
                try
                {
                    return await execute(o);
                }
                finally
                {
                    // The delay sits in finally, so it also follows a failed task: with a throttle
                    // of 500 the command stays disabled for 500 ms after the task ends.
                    if (throttle > 0)
                        await Task.Delay(throttle);
                    Interlocked.Exchange(ref busy, 0);
                    isBusy.OnNext(false);
                }
            }, canRun);
        }
    }
}
