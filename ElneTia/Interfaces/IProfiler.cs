/*
 * Starts a profiling step from a description. The compiler supplies the caller's member name, file
 * and line, and the step comes back as an IDisposable.
 */
using System;
using System.Runtime.CompilerServices;

namespace ElneTia.Interfaces
{
	public interface IProfiler
	{
		IDisposable Step(string description, [CallerMemberName]string callerName = null, [CallerFilePath]string callerFilePath = null, [CallerLineNumber]int callerLineNumber = -1);
	}
}
