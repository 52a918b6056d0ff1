/*
 * Provides mutual exclusion per string key, using a one-slot semaphore created on a key's first
 * use and kept until disposal. Lock waits, or times out, until the key is free and returns a
 * handle whose disposal releases it. The dictionary lock guards lookups and the Throw flag but is
 * not held while waiting, so callers on other keys are not blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia
{
    public class LockManager : IDisposable
    {
        private readonly Dictionary<string, LockSemaphore> _semaphores = new Dictionary<string, LockSemaphore>();
        private bool _isDisposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _isDisposed = true;
            lock (_semaphores)
            {
                var semaphores = _semaphores.Values.ToArray();
                _semaphores.Clear();

                // Only semaphores free right now are disposed here. A held one is released, not
                // disposed, when its handle is released, so callers still waiting on it can proceed.
                semaphores.Where(x => x.Wait(TimeSpan.Zero)).ForEach(s => s.Dispose());
            }
        }

        public IDisposable Lock(string key, LockOptions options = default)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(LockManager));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            LockSemaphore semaphore;
            lock (_semaphores)
            {
                if (!_semaphores.ContainsKey(key))
                {
                    _semaphores.Add(key, new LockSemaphore());
                }

                semaphore = _semaphores[key];
                // While a key is held with ThrowUntilReleased, further Lock calls on it fail at
                // once instead of queueing; releasing the handle clears the flag.
                if (semaphore.Throw)
                {
                    throw new InvalidOperationException("Unable to acquire a lock for key '" + key + "'.");
                }

                // This caller's option is written before it waits and written again once it holds
                // the semaphore.
                semaphore.Throw = options.ThrowUntilReleased;
            }

            // A null timeout waits indefinitely; an expired timeout throws TimeoutException
            // without taking the key.
            if (options.Timeout == null)
            {
                semaphore.Wait();
            }
            else if (!semaphore.Wait(options.Timeout.Value))
            {
                throw new TimeoutException("Unable to acquire a lock for key '" + key + "'.");
            }

            if (options.ThrowUntilReleased)
            {
                lock (_semaphores)
                {
                    semaphore.Throw = true;
                }
            }

            return new DelegateDisposable(() =>
            {
                lock (_semaphores)
                {
                    // After disposal the semaphore is only released and its flag is left as it is,
                    // because the dictionary no longer hands it out.
                    if (_isDisposed)
                    {
                        semaphore.Release();
                        return;
                    }

                    semaphore.Release();
                    semaphore.Throw = false;
                }
            });
        }

        /// <summary>
        /// A semaphore with one slot, free at start, plus the flag Lock reads.
        /// </summary>
        private class LockSemaphore : SemaphoreSlim
        {
            public LockSemaphore()
                : base(1, 1)
            {
                // Nothing to do.
            }

            public bool Throw { get; set; }
        }
    }
}
