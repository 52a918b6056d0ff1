/*
 * Feeds workout data to the player. It exposes the workout's identity, course, and current and
 * next intervals, each with change streams. It answers tick-indexed queries for trainer mode,
 * target power, peak power phase and text. It takes recorded workout data to move the position
 * forward, rewind it, or extend and undo interval extensions.
 */
using System;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Plots;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Player
{
    /// <summary>
    /// What do we need to feed the IWorkoutPlayer workout data?
    /// </summary>
    public interface IWorkoutSource
    {
        string WorkoutName { get; }
        int WorkoutId { get; }
        ClientSupportLevel WorkoutClientSupportLevel { get; }
        bool IsFreeRide { get; }
        WorkoutCourseData CurrentCourse { get; }
        IObservable<WorkoutCourseData> CurrentCourseObservable { get; }
        IIntervalData WorkoutInterval { get; }
        IIntervalData CurrentInterval { get; }
        IIntervalData NextInterval { get; }
        bool IsInWarmup { get; }
        bool IsInCooldown { get; }
        /// <summary>
        /// This is the only property here with a setter.
        /// </summary>
        bool WorkoutHasStarted { get; set;}
        IObservable<bool> CanExtendInterval { get; }
        IObservable<bool> CanUndoExtendInterval { get; }
        IObservable<IIntervalData> WorkoutIntervalDataUpdated { get; }
        IObservable<IIntervalData> CurrentIntervalDataUpdated { get; }
        IObservable<IIntervalData> LastCurrentIntervalCompleted { get; }

        IExtendInterval[] ExtendIntervals { get; }

        PeakPowerPhaseTarget PeakPowerPhaseTarget(int tick);
        ITrainerMode ModeData(int ticks);
        double[] TargetPowerPercent(int ticks);
        IWorkoutText Text(int ticks);
        void StartWithExistingRideData(IWorkoutRecordData rideFile);
        Tuple<ICourseData[], ICourseIntervalData[]> GetCourseInformationIfComplete();
        /// <summary>
        /// Takes the concrete shared WorkoutData type, not the IWorkoutData interface used by the
        /// other data calls.
        /// </summary>
        void ProcessNext(Shared.Services.Domain.WorkoutData workoutData);

        /// <summary>
        ///     Update the player to new tick.
        /// 
        ///     If ticks == -1 we're being asked to push the current work forward.
        /// </summary>
        /// <param name="ticks"></param>
        /// <param name="workoutData"></param>
        /// <returns></returns>
        bool UpdatePosition(int ticks, IWorkoutData[] workoutData);
        /// <summary>
        /// Unlike UpdatePosition, this takes no tick; only the workout data passed in is given.
        /// </summary>
        void RewindToPosition(IWorkoutData[] workoutData);

        /// <summary>
        /// Both extension calls take the current tick and the recorded data; extend returns one
        /// IExtendInterval, while undo returns an array.
        /// </summary>
        IExtendInterval ExtendCurrentInterval(int ticks, int durationInSeconds, IWorkoutData[] workoutData);
        IExtendInterval[] UndoLastExtendInterval(int ticks, IWorkoutData[] workoutData);
    }
}
