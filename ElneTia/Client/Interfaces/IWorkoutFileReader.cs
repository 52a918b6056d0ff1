using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using Workout = ElneTia.Client.Domain.Workout;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Window into a workout file.
    /// </summary>
    public interface IWorkoutFileReader
    {
        /// <summary>
        /// Describes the file.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the converted units.
        /// </summary>
        string Units { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Length of the workout in ticks, the same unit the tick arguments below use.
        /// </summary>
        int TotalTicks { get; }

        Workout Workout { get; }

        /// <summary>
        /// Course data read from the file.
        /// </summary>
        ICourseData[] CourseData();

        ICourseIntervalData[] IntervalData();

        /// <summary>
        /// Peak power phase target at the given tick.
        /// </summary>
        PeakPowerPhaseTarget PeakPowerPhaseTarget(int tick);

        /// <summary>
        /// Trainer mode in effect at the given tick.
        /// </summary>
        ITrainerMode ModeData(int ticks);

        /// <summary>
        /// Target power, as percentages, at the given tick.
        /// </summary>
        double[] TargetPowerPercent(int ticks);

        /// <summary>
        /// Text to show at the given tick.
        /// </summary>
        IWorkoutText Text(int ticks);

        /// <summary>
        /// False when the file could not be read as a workout.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Tick at which the ramp test cooldown text begins.
        /// </summary>
        int RampTestCooldownTextStart { get; }
    }
}
