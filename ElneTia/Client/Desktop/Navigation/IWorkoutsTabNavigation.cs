/*
 * Generic navigation module for any workouts tab view model, adding asynchronous selection of a
 * workout model.
 */
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Navigation {
    public interface IWorkoutsTabNavigation<in TViewModel> : INavigationModule<TViewModel>
        where TViewModel : BaseViewModel {
        System.Threading.Tasks.Task SelectWorkout(TViewModel viewModel, WorkoutModel model);
    }
}
