/*
 * A timed step in a tree of parent and children, with an index, the caller, a description, the
 * elapsed time and a printable form.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Interfaces
{
	public interface IStep
	{
		string Caller { get; }
		IList<IStep> Children { get; }
		string Description { get; }
		TimeSpan Elapsed { get; }
		int Index { get; }
		IStep Parent { get; }
		string PrettyString { get; }
	}
}
