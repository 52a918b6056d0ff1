/*
 * Queues work as a Task. It runs on the caller's synchronization context, such as a UI thread,
 * when one exists, and otherwise on the task factory's default scheduler.
 */
namespace ElneTia
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	public class Dispatch
	{
		public static Task Async(Action action)
		{
			// The context is checked when Async is called, not when the work later runs.
			if (SynchronizationContext.Current == null)
			{
				return Task.Factory.StartNew(action);
			}

			return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None,
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		public static Task<T> Async<T>(Func<T> func)
		{
			if (SynchronizationContext.Current == null)
			{
				return Task<T>.Factory.StartNew(func);
			}

			return Task<T>.Factory.StartNew(func, CancellationToken.None, TaskCreationOptions.None,
				TaskScheduler.FromCurrentSynchronizationContext());
		}
	}
}
