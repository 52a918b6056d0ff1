using System;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Services;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// A workout player plays the workout data in a <see cref="WorkoutRecord"/> to an actual rider.
    /// <para>
    /// Note that the WorkoutRecord must already have the <see cref="WorkoutRecord.Workout"/> property set, and must
    /// be persisted already for this player to work. IE, this isn't a simulator for when the ride has not yet begun.
    /// </para>
    /// </summary>
    public interface IWorkoutPlayer : IDisposable
    {
        /// <summary>
        /// Id of the workout being played.
        /// </summary>
        int WorkoutId { get; }
        string WorkoutName { get; }
        /// <summary>
        /// True for a ramp test, which can propose a new FTP through
        /// CalculateNewFtpFromCurrentEffort.
        /// </summary>
        bool IsRampTest { get; }
        /// <summary>
        /// Emits the course each time it changes; CurrentCourse holds the latest.
        /// </summary>
        IObservable<WorkoutCourseData> CurrentCourseObservable { get; }
        WorkoutCourseData CurrentCourse { get; }
        /// <summary>
        /// Whether the player may start on its own, for example from pedaling.
        /// </summary>
        bool AllowAutoStart { get; set; }
        bool AllowStart { get; set; }
        /// <summary>
        /// FTP policy used to turn target percentages into watts.
        /// </summary>
        FtpPolicy FtpFor { get; }
        bool CanSaveWorkout { get; }
        PedalToPlayOption PedalToPlayOption { get; }
        /// <summary>
        /// Controller for the trainer the workout is played to.
        /// </summary>
        IDeviceController DeviceController { get; }
        /// <summary>
        /// Samples recorded so far in this ride.
        /// </summary>
        IWorkoutData[] WorkoutData { get; }
        /// <summary>
        /// Current intensity setting; SetIntensity changes it and IntensityUpdated reports it.
        /// </summary>
        int Intensity { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is in the time of completing a workout.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is completing; otherwise, <c>false</c>.
        /// </value>
        bool IsCompleting { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is completed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is completed; otherwise, <c>false</c>.
        /// </value>
        bool IsCompleted { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is counting down.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is counting down until the workout starts; otherwise, <c>false</c>.
        /// </value>
        bool IsCountingDown { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is paused by pedaling.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is paused by pedaling; otherwise, <c>false</c>.
        /// </value>
        bool IsPausedByPedaling { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is paused by spindown.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is paused by spindown; otherwise, <c>false</c>.
        /// </value>
        bool IsPausedBySpindown { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is playing/running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        bool IsRunning { get; }

        /// <summary>
        /// Marked true by StartCommand when ride requested; marked false by run()
        /// </summary>
        bool IsStarting { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has started.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has started; otherwise, <c>false</c>.
        /// </value>
        bool IsStarted { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is in warmup.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in warmup; otherwise, <c>false</c>.
        /// </value>
        bool IsInWarmup { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is in cooldown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in cooldown; otherwise, <c>false</c>.
        /// </value>
        bool IsInCooldown { get; }

        /// <summary>
        /// Current position in the workout, in ticks.
        /// </summary>
        int Ticks { get; }
        /// <summary>
        /// Asked before starting; a false result stops the start.
        /// </summary>
        Func<Task<bool>> PermitStart { get; set; }
        WorkoutRecord WorkoutRecord { get; }
        /// <summary>
        /// Interval being ridden now.
        /// </summary>
        IIntervalData CurrentInterval { get; }
        /// <summary>
        /// Interval after the current one.
        /// </summary>
        IIntervalData NextInterval { get; }

        /// <summary>
        /// Emits whether the current interval may be extended now.
        /// </summary>
        IObservable<bool> CanExtendInterval { get; }
        /// <summary>
        /// Emits whether the last extension may be undone now.
        /// </summary>
        IObservable<bool> CanUndoExtendInterval { get; }

        IObservable<bool> AllowAutoStartUpdated { get; }
        IObservable<bool> CanSaveWorkoutUpdated { get; }
        IObservable<PedalToPlayOption> PedalToPlayOptionUpdated { get; }
        /// <summary>
        /// Live sensor values are nullable; null means no reading.
        /// </summary>
        IObservable<int?> CurrentCadenceUpdated { get; }
        IObservable<int?> CurrentHeartRateUpdated { get; }
        IObservable<int?> CurrentPowerUpdated { get; }
        IObservable<int?> CurrentSmoothedPowerUpdated { get; }
        IObservable<double?> CurrentSpeedUpdated { get; }
        IObservable<PedalForceAngleSummary> CurrentPedalForceAngleSummaryUpdated { get; }
        IObservable<double?> CurrentPedalPowerRightBalanceUpdated { get; }
        IObservable<Devices.Client.Interfaces.Enum.RiderPosition?> CurrentRiderPositionUpdated { get; }
        /// <summary>
        /// Emits the target power in watts when it changes.
        /// </summary>
        IObservable<int> TargetPowerUpdated { get; }
        IObservable<PeakPowerPhaseTarget> TargetPeakPowerPhaseUpdated { get; }
        IObservable<int> IntensityUpdated { get; }
        IObservable<bool> IsCountingDownUpdated { get; }
        IObservable<bool> IsRunningUpdated { get; }
        /// <summary>
        /// Emits the time elapsed in the current interval.
        /// </summary>
        IObservable<TimeSpan> IntervalTimeUpdated { get; }
        /// <summary>
        /// Emits the total time ridden.
        /// </summary>
        IObservable<int> TotalTimeUpdated { get; }
        IObservable<IWorkoutText> WorkoutTextUpdated { get; }
        /// <summary>
        /// Emits the record when the ride starts.
        /// </summary>
        IObservable<WorkoutRecord> WorkoutStarted { get; }
        /// <summary>
        /// Emits the record once the ride is completed.
        /// </summary>
        IObservable<WorkoutRecord> WorkoutCompleted { get; }
        /// <summary>
        /// Emits when the ride is thrown away instead of saved.
        /// </summary>
        IObservable<object> WorkoutDiscarded { get; }
        IObservable<IWorkoutData> WorkoutDataUpdated { get; }
        IObservable<IIntervalData> WorkoutIntervalDataUpdated { get; }
        IObservable<IIntervalData> CurrentIntervalDataUpdated { get; }
        IObservable<IIntervalData> LastIntervalDataUpdated { get; }

        /// <summary>
        /// Finishes the ride so it can be saved.
        /// </summary>
        Task CompleteWorkoutAsync();
        /// <summary>
        /// Ends the ride without keeping it.
        /// </summary>
        Task DiscardWorkoutAsync();
        /// <summary>
        /// Moves playback to the given tick.
        /// </summary>
        void ChangeTicks(int ticks);
        void Pause();
        void SetIntensity(int intensity);
        void Start();

        /// <summary>
        /// Returns the FTP suggested by the effort ridden so far.
        /// </summary>
        int CalculateNewFtpFromCurrentEffort();

        /// <summary>
        /// Switches the ramp test to its cooldown using the FTP the rider accepted.
        /// </summary>
        void PrepareForRampTestCooldown(int acceptedFtp);

        /// <summary>
        /// Adds the given number of seconds to the current interval.
        /// </summary>
        void ExtendCurrentInterval(int durationInSeconds);
        /// <summary>
        /// Removes the most recent interval extension.
        /// </summary>
        void UndoLastExtendInterval();
    }
}
