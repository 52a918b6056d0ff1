/*
 * Turns an Action into an IDisposable that runs the action when it is disposed.
 */
namespace ElneTia
{
	using System;

	public class DelegateDisposable : IDisposable
	{
		public DelegateDisposable(Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			this.Action = action;
		}

		public Action Action { get; }

		/// <summary>
		/// Each call to Dispose invokes the action again.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Action?.Invoke();
			}
		}
	}
}
