/*
 * Wraps one item and an async delegate as an awaitable job. Start runs the delegate with a
 * cancellation token, retrying on failure, and completes Task with true on success. Once failures
 * exceed the retry count, Task completes with false, or faults with the last exception when
 * swallowing is off. Cancel signals the token the delegate receives, and awaiting the job awaits
 * Task.
 */
namespace ElneTia.Client.Services
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Interfaces;

    public class Job<T> : IJob<T>
    {
        private readonly Func<T, CancellationToken, Task> _delegate;
        private readonly int _retries;
        private readonly bool _swallow;
        private readonly TaskCompletionSource<bool> _completionSource = new TaskCompletionSource<bool>();
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public Job(T item, Func<T, CancellationToken, Task> @delegate, int retries, bool swallow = true)
        {
            if (@delegate == null)
            {
                throw new ArgumentNullException(nameof(@delegate));
            }

            _retries = retries;
            _delegate = @delegate;

            Item = item;
            _swallow = swallow;
        }

        public T Item { get; }

        public Task<bool> Task => _completionSource.Task;

        public void Cancel()
        {
            try
            {
                _tokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Do nothing, item was already processed
            }
        }

        /// <summary>
        /// Lets the job itself be awaited, yielding the same bool as Task.
        /// </summary>
        public TaskAwaiter<bool> GetAwaiter()
        {
            return Task.GetAwaiter();
        }

        public async Task Start()
        {
            int count = 0;
            // Attempts follow one another immediately, with no delay between them.
            while (true)
            {
                try
                {
                    await _delegate(Item, _tokenSource.Token);
                    _completionSource.SetResult(true);
                    break;
                }
                catch (Exception e)
                {
                    // Retries counts extra attempts: with retries 2 the delegate runs up to 3
                    // times, and with 0 it runs once. A cancellation exception is caught and
                    // retried like any other failure.
                    if (++count > _retries)
                    {
                        if (_swallow)
                        {
                            _completionSource.SetResult(false);
                        }
                        else
                        {
                            _completionSource.SetException(e);
                        }

                        break;
                    }
                }
            }
        }
    }
}
