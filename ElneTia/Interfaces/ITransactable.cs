/*
 * Commits, rolls back or undoes changes, either all of them or those a predicate selects.
 */
using System;

namespace ElneTia.Interfaces
{
	public interface ITransactable
	{
		bool IsDirty { get; }
		void Commit();
		void Rollback();
		void Undo();
		void Undo(Func<IChange, bool> predicate);
	}
}
