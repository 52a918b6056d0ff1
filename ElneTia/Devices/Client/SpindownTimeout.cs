/*
 * Watches pedaling speed after Start and publishes a message on SpindownTimeoutTriggered once
 * speed has been above zero, drops to exactly zero and stays at zero for five seconds. Start arms
 * the watcher, SetPedalingSpeed feeds readings, and Reset disarms it and cancels any pending
 * timer. All of this state changes under one lock. The timer callback calls Reset before
 * publishing, so Start must be called again before later readings count.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Client
{
    public class SpindownTimeout : IDisposable
    {
        private Subject<string>
            _spindownTimeoutTriggeredSubject = new Subject<string>();

        private readonly object _timerLocker = new object();
        private IDisposable _pedalingStoppedTimeout;
        private bool _wasPedaling = false;
        private bool _hasStarted = false;
        private bool _disposed;

        public IObservable<String> SpindownTimeoutTriggered { get { return _spindownTimeoutTriggeredSubject; } }

        public void Reset()
        {
            lock (_timerLocker)
            {
                _hasStarted = false;
                _wasPedaling = false;
                _pedalingStoppedTimeout?.Dispose();
                _pedalingStoppedTimeout = null;
            }
        }

        public void Start()
        {
            lock (_timerLocker)
            {
                if (_hasStarted) return;
                _hasStarted = true;
            }
        }

        public void SetPedalingSpeed(double speed)
        {
            lock (_timerLocker)
            {
                // Readings sent before Start or after Dispose are ignored.
                if (!_hasStarted || _disposed) return;

                if (speed > 0)
                {
                    _wasPedaling = true;
                }
                //if it was pedling but has stopped, but we haven't generated a stop event
                if (_wasPedaling && speed.Equals(0))
                {
                    // Repeated zero readings keep the existing timer, so the five seconds are not
                    // restarted. For example, speeds 3, 0, 0 arm the timer on the first 0 and
                    // leave it running on the second.
                    if (_pedalingStoppedTimeout != null) return;
                    if (!_hasStarted || _disposed) return;
                    _pedalingStoppedTimeout = Observable.Timer(TimeSpan.FromSeconds(5)).Subscribe(TimeoutTriggered);
                    return;
                }
                // Any nonzero reading, or a zero before pedaling was ever seen, cancels the
                // countdown. For example, speeds 3, 0, 2 arm the timer and then dispose it.
                _pedalingStoppedTimeout?.Dispose();
                _pedalingStoppedTimeout = null;
            }
        }

        private void TimeoutTriggered(long a)
        {
            // Reset clears _hasStarted, so readings are ignored until Start is called again.
            Reset();
            _spindownTimeoutTriggeredSubject?.OnNext("Calibration attempt timed out.");
        }

        public void Dispose()
        {
            lock (_timerLocker)
            {
                _spindownTimeoutTriggeredSubject?.Dispose();
                _spindownTimeoutTriggeredSubject = null;
                _pedalingStoppedTimeout?.Dispose();
                _pedalingStoppedTimeout = null;
                _disposed = true;
            }
        }
    }
}
