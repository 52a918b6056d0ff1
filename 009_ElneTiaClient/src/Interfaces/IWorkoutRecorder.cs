using System;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Writes ride data for one record; dispose it when the ride is over.
    /// </summary>
    public interface IWorkoutRecorder : IDisposable
    {
        void Record(ICourseIntervalData[] items);
        void Record(IWorkoutData[] items);
        void Record(IExtendInterval[] items);
        void Record(IIntervalData[] items);
        /// <summary>
        /// Records every kind of ride data in one call.
        /// </summary>
        void Record(ICourseData[] courseDatas, ICourseIntervalData[] courseIntervalDatas, IExtendInterval[] extendIntervals, IWorkoutData[] workoutData);
    }
}
