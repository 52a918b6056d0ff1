/*
 * Event arguments that carry a single item of type T, fixed at construction.
 */
namespace ElneTia
{
	using System;

	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T item)
		{
			this.Item = item;
		}

		public T Item { get; private set; }
	}
}
