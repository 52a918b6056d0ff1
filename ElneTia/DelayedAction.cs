/*
 * Runs an action once after a delay unless it is cancelled first. Each Start creates a fresh
 * CancellationTokenSource, and Cancel, Dispose and Restart act on the most recent one.
 */
namespace ElneTia
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using Extensions;

	public class DelayedAction : IDisposable
	{
		private CancellationTokenSource _tokenSource;
		private readonly Action _action;
		private readonly TimeSpan _delay;

		public DelayedAction(TimeSpan delay, Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			this._action = action;
			this._delay = delay;
		}

		public void Cancel() => this._tokenSource?.Cancel();

		public void Dispose()
		{
			this.Cancel();
			this._tokenSource?.Dispose();
		}

		public void Start(TaskScheduler taskScheduler = null)
		{
			// Without a scheduler argument, Start must run on a thread that has a
			// SynchronizationContext, because FromCurrentSynchronizationContext throws otherwise.
			// The action then runs on that context, and a negative delay is clamped to zero.
			taskScheduler = taskScheduler ?? TaskScheduler.FromCurrentSynchronizationContext();

			this._tokenSource = new CancellationTokenSource();
			var cancellationToken = this._tokenSource.Token;

			Task.Delay(Math.Max(0, (int)this._delay.TotalMilliseconds), cancellationToken)
				.ContinueWith(t =>
				{
					// ContinueWith runs even when the delay task is cancelled, so this check is
					// what keeps a cancelled timer from firing.
					if (cancellationToken.IsCancellationRequested == false)
					{
						this._action?.Invoke();
					}
				}, taskScheduler)
				.DoNotAwait();
		}

		/// <summary>
		/// Cancels the pending run and starts a new full delay on the current synchronization
		/// context, whatever scheduler the earlier Start used.
		/// </summary>
		public void Restart()
		{
			this._tokenSource?.Cancel();
			this.Start();
		}
	}
}
