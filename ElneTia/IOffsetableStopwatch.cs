using System;
using System.Diagnostics;

namespace ElneTia
{
    /// <summary>
    /// Implements an offsetable stopwatch <see href="http://en.wikipedia.org/wiki/Stopwatch"/>. Elapsed time is calculated
    /// by <see cref="System.Diagnostics.Stopwatch.Elapsed"/> + <see cref="IOffsetableStopwatch.Offset"/>.
    /// </summary>
    public interface IOffsetableStopwatch
    {
        /// <summary>
        /// <see cref="Stopwatch.Elapsed"/> + <see cref="IOffsetableStopwatch.Offset"/>
        /// </summary>
        TimeSpan Elapsed { get; }
        
        /// <summary>
        /// <see cref="Stopwatch.IsRunning"/>
        /// </summary>
        bool IsRunning { get; }
        
        /// <summary>
        /// Calculated as a result of <see cref="IOffsetableStopwatch.Elapsed"/> on stop - <see cref="Stopwatch.Elapsed"/>.
        /// By setting <see cref="Offset"/> with a value create stopwatch could be restored.
        /// </summary>
        TimeSpan Offset { get; set; }

        /// <summary>
        /// <see cref="Stopwatch.Reset"/>
        /// </summary>
        void Reset();
        
        /// <summary>
        /// <see cref="Stopwatch.Restart"/>
        /// </summary>
        void Restart();
        
        /// <summary>
        /// <see cref="Stopwatch.Start"/>
        /// </summary>
        void Start();
        
        /// <summary>
        /// <see cref="Stopwatch.Stop"/>
        /// </summary>
        void Stop();
    }
}
