// Stand-in for Xamarin.Mac's CoreFoundation DispatchQueue (macOS only): a serial queue that runs
// the dispatched actions one after another, in order, on a worker thread.
using System;
using System.Threading.Tasks;

namespace CoreFoundation
{
    public class DispatchQueue
    {
        private readonly object _lock = new object();
        private Task _last = Task.CompletedTask;

        public DispatchQueue(string label)
        {
        }

        public void DispatchAsync(Action action)
        {
            lock (_lock)
            {
                _last = _last.ContinueWith(_ => action(), TaskScheduler.Default);
            }
        }
    }
}
