/*
 * An IProfiler that measures nothing. Step ignores its description and caller details and returns
 * a new disposable whose Dispose does nothing, so using blocks around steps still run.
 */
using System;
using System.Runtime.CompilerServices;
using ElneTia.Interfaces;

namespace ElneTia
{
    public class NullProfiler : IProfiler
    {
        public IDisposable Step(
            string description,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = -1)
        {
            return new Disposable();
        }

        private class Disposable : IDisposable
        {
            public void Dispose()
            {
                // Nothing to do.
            }
        }
    }
}
