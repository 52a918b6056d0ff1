/*
 * Disposable recorder that takes workout data as arrays; each params overload records one kind of
 * item, and the last overload takes several kinds in one call.
 */
using System;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IWorkoutRecorder : IDisposable
    {
        void Record(params ICourseIntervalData[] items);
        void Record(params IWorkoutData[] items);
        void Record(params IExtendInterval[] items);
        void Record(params IIntervalData[] items);
        /// <summary>
        /// This is the only overload that takes course data; interval data still goes through the
        /// IIntervalData overload.
        /// </summary>
        void Record(ICourseData[] courseDatas, ICourseIntervalData[] courseIntervalDatas, IExtendInterval[] extendIntervals, IWorkoutData[] workoutData);
    }
}
