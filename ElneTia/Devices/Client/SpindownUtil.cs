/*
 * Builds an observable that emits a Requested spindown update at once and then fails with
 * CalibrationRequestFailedException half a second later on the main-thread scheduler. Replay with
 * a buffer of one, connected at once, means the sequence runs whether or not anyone subscribes.
 * Late subscribers still receive the Requested update followed by the error.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client
{
    public class SpindownUtil
    {
        public static IObservable<ISpindownUpdate> CreateDelayedSpindownFailure(IDeviceScheduler scheduler)
        {
            var rv = Observable.Create<ISpindownUpdate>(observer =>
            {
                observer.OnNext(new SpindownUpdate() {Status = SpindownUpdateStatus.Requested});

                var scheduledFailure = scheduler.GetMainThreadScheduler()
                    .Schedule(
                        String.Empty,
                        TimeSpan.FromSeconds(0.5),
                        (_, _) =>
                        {
                            observer.OnError(new CalibrationRequestFailedException());
                            return Disposable.Empty;
                        });

                // Disposing the connection cancels the scheduled failure if it has not yet run.
                return Disposable.Create(() =>
                {
                    scheduledFailure?.Dispose();
                    scheduledFailure = null;
                });
            }).Replay(bufferSize: 1);

            // Connect subscribes to the source now, so the half-second countdown begins when this
            // method runs, not on first subscription.
            rv.Connect();

            return rv;
        }
    }
}
