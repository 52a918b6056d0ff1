/*
 * Writes an 'entering code' line when a scope opens and a 'leaving code' line when the returned
 * object is disposed. Both lines go through TrackingLastFileLogger.Log, so nothing is written
 * until a logger has registered.
 */
namespace ElneTia
{
    using System;

    public static class EnterExitLoggingUtil
    {
        public static IDisposable LogEnterAndExit(this object logCategory, string codeBeingEntered)
        {
            // The tag is the runtime type name of logCategory, or 'empty' when it is null; for
            // example, a call on a FileLogger instance is tagged 'FileLogger'.
            return new EnterAndDisposeLogger(logCategory?.GetType()?.Name ?? "empty", codeBeingEntered);
        }

        private class EnterAndDisposeLogger : IDisposable
        {
            private readonly string _logLabel;
            private readonly string _codeBeingEntered;

            public EnterAndDisposeLogger(string logLabel, string codeBeingEntered)
            {
                this._logLabel = logLabel;
                this._codeBeingEntered = codeBeingEntered;
                TrackingLastFileLogger.Log("entering code: " + this._codeBeingEntered, this._logLabel);
            }

            public void Dispose()
            {
                TrackingLastFileLogger.Log("leaving code: " + this._codeBeingEntered, this._logLabel);
            }
        }
    }
}
