using System;

namespace ElneTia.Client
{
    /// <summary>
    /// Disposable handle to a recording that can be stopped and restarted.
    /// </summary>
    public interface ITrackHandle : IDisposable
    {
        /// <summary>
        /// Stops recording.
        /// </summary>
        void Stop();

        /// <summary>
        /// Starts recording
        /// </summary>
        void Start();
    }
}
