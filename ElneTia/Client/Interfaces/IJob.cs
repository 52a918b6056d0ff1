using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Interface implemented by the underlying object that will process upload jobs.
    /// </summary>
    /// <typeparam name="T">The type of item being processed.</typeparam>
    public interface IJob<out T>
    {
        /// <summary>
        /// The item being processed.
        /// </summary>
        T Item { get; }

        /// <summary>
        /// A task that represents the item when processed.
        /// </summary>
        Task<bool> Task { get; }

        /// <summary>
        /// Cancel processing.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Helps with await usage.
        /// </summary>
        TaskAwaiter<bool> GetAwaiter();
    }
}
