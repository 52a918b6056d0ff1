/*
 * Adds a settable time offset to a Stopwatch's elapsed time. With Offset of 10 s and 5 s measured,
 * Elapsed reads 15 s. Reset and Restart clear only the measured part and keep Offset.
 */
using System;
using System.Diagnostics;

namespace ElneTia
{
    public class OffsetableStopwatch
        : IOffsetableStopwatch
    {
        public TimeSpan Offset { get; set; }

        private readonly Stopwatch _stopwatch = new Stopwatch();

        public TimeSpan Elapsed
        {
            get { return this.Offset + _stopwatch.Elapsed; }
        }

        public bool IsRunning
        {
            get { return _stopwatch.IsRunning; }
        }

        public void Reset() { _stopwatch.Reset(); }
        public void Restart() { _stopwatch.Restart(); }
        public void Start() { _stopwatch.Start(); }
        public void Stop() { _stopwatch.Stop(); }
    }
}
