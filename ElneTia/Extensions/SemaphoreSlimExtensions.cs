/*
 * Helpers that run code, or hand out a lock, while holding one slot of a SemaphoreSlim.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElneTia.Extensions {
    public static class SemaphoreSlimExtensions {

        public static void Invoke( this SemaphoreSlim semaphore, Action action ) {
            // Release in finally frees the slot even when action throws.
            try {
                semaphore.Wait();
                action();
            } finally {
                semaphore.Release();
            }
        }

        public static T Return<T>( this SemaphoreSlim semaphore, Func<T> func ) {
            try {
                semaphore.Wait();
                return func();
            } finally {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Waits asynchronously for a slot and returns an object whose disposal releases it.
        /// Dispose it, for example with a using block, or the slot stays taken.
        /// </summary>
        public static async Task<IDisposable> AsAsyncLock( this SemaphoreSlim semaphore ) {
            await semaphore.WaitAsync();
            return new DelegateDisposable( () => { semaphore.Release(); } );
        }

    }
}
