/*
 * Fluent helpers that register or deregister a disposable with an ILifetimeManager and return the
 * same instance for chaining.
 */
using System;
using ElneTia.Interfaces;

namespace ElneTia.Extensions
{
    public static class DisposableExtensions
    {
        public static T DeregisterWith<T>(this T disposable, ILifetimeManager lifetimeManager, bool dispose = false) where T : IDisposable
        {
            lifetimeManager.Deregister(disposable, dispose);
            return disposable;
        }

        /// <summary>
        /// The single disposable is wrapped in a one-element array to match Register's parameter.
        /// </summary>
        public static T RegisterWith<T>(this T disposable, ILifetimeManager lifetimeManager) where T : IDisposable
        {
            lifetimeManager.Register(new IDisposable[] { disposable });
            return disposable;
        }
    }
}
