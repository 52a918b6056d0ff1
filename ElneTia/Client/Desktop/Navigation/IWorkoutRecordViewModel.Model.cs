/*
 * Part of a partial interface, adding the record model and a video flag.
 */
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Navigation {
    public partial interface IWorkoutRecordViewModel {
        WorkoutRecordModel Model { get; }

        bool IsVideo { get; }
    }
}
