/*
 * Holds changes to enumerate, count, add or remove, or to take out via Dequeue or Pop.
 */
using System.Collections.Generic;

namespace ElneTia.Interfaces
{
	public interface IChangeList : IEnumerable<IChange>
	{
		int Count { get; }
		void Add(IChange change);
		IChange Dequeue();
		IChange Pop();
		bool Remove(IChange change);
	}
}
