using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Navigation {
    public interface IWorkoutsTabNavigation<in TViewModel> : INavigationModule<TViewModel>
        where TViewModel : BaseViewModel {
        /// <summary>
        /// Invoked when a workout is chosen in the tab.
        /// </summary>
        IPathInvokable<TViewModel, WorkoutModel> SelectWorkout { get; }
    }
}
