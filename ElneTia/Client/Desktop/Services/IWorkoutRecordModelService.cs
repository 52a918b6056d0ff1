/*
 * Loads a workout record's data and saves or resets its notes asynchronously; Discard, which also
 * takes the record model, is the one synchronous call.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Services {
    public interface IWorkoutRecordModelService {
        Task<IWorkoutRecordData> LoadData(WorkoutRecordModel model);

        Task SaveNotes(WorkoutRecordModel model);

        Task ResetNotes(WorkoutRecordModel model);

        void Discard(WorkoutRecordModel workoutRecordModel);
    }
}
