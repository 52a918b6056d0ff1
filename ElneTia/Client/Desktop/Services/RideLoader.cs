/*
 * Wraps a workout record file service so the read runs on the thread pool via Task.Run; a null
 * service is rejected when the loader is built.
 */
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Reads a workout record's ride file off the calling thread.
    /// </summary>
    public class RideLoader
    {
        private readonly IWorkoutRecordFileService _workoutRecordFileService;

        public RideLoader(IWorkoutRecordFileService workoutRecordFileService)
        {
            _workoutRecordFileService = workoutRecordFileService ?? throw new System.ArgumentNullException(nameof(workoutRecordFileService));
        }

        public Task<IWorkoutRecordData> LoadAsync(WorkoutRecord workoutRecord)
        {
            // The cast to IWorkoutRecordData happens inside the task, so a failing read or cast
            // faults the returned task instead of throwing at the call.
            return Task.Run(() => (IWorkoutRecordData)_workoutRecordFileService.Read(workoutRecord));
        }
    }
}
