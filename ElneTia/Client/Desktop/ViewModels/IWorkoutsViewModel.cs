/*
 * Reactive workouts view model exposing a count, a title, and whether it lists all workouts.
 */
using ReactiveUI;

namespace ElneTia.Client.Desktop.ViewModels {
    public interface IWorkoutsViewModel : IReactiveObject {
        int WorkoutCount { get; }
        string Title { get; }

        bool IsAllWorkoutListViewModel { get; }
    }
}
