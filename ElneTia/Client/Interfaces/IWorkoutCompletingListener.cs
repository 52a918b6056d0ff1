using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Listener interface for classes who need notification when a workout is completing.
    /// </summary>
    public interface IWorkoutCompletingListener
    {
        /// <summary>
        /// Gets the priority the listener is run at. *Lower* numbers run first.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        int Priority { get;  }

        /// <summary>
        /// Called when a workout is completing, before the workout is uploaded.
        /// </summary>
        /// <param name="workoutRecord">The workout record.</param>
        Task OnWorkoutCompleting(WorkoutRecord workoutRecord, IIntervalData[] intervals);
    }
}
