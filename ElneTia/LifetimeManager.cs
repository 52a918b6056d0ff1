/*
 * Collects disposable objects and disposes them together. Purge does this and leaves the manager
 * usable; Dispose also marks it disposed for ThrowIfDisposed. Every list operation runs under a
 * lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia
{
    public class LifetimeManager : ILifetimeManager
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _disposed;

        /// <summary>
        /// Dispose(false) returns at once, so registered items are disposed only by an explicit
        /// Dispose or Purge.
        /// </summary>
        ~LifetimeManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Removes the item without disposing it unless asked; with dispose true, the item is
        /// disposed even if it was never registered.
        /// </summary>
        public void Deregister(IDisposable item, bool dispose = false)
        {
            lock (_disposables)
            {
                _disposables.Remove(item);

                if (dispose)
                {
                    item.Dispose();
                }
            }
        }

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

            _disposed = true;
            Purge();
        }

        public void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(LifetimeManager));
            }
        }

        public void Purge()
        {
            lock (_disposables)
            {
                foreach (var item in _disposables)
                {
                    item?.Dispose();
                }

                _disposables.Clear();
            }
        }

        /// <summary>
        /// A null array is ignored and an item already present is skipped, so each item is disposed
        /// once per Purge.
        /// </summary>
        public void Register(params IDisposable[] items)
        {
            lock (_disposables)
            {
                foreach (var item in items ?? Enumerable.Empty<IDisposable>())
                {
                    if (!_disposables.Contains(item))
                    {
                        _disposables.Add(item);
                    }
                }
            }
        }
    }
}
