/*
 * Navigation module for the plan view, with asynchronous moves to the plan's workout list or to
 * one chosen workout.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop.Navigation {
    public interface IPlanNavigation : INavigationModule<PlanViewModel> {
        Task NavigateToWorkoutsAsync(PlanViewModel viewModel);

        Task NavigateToWorkoutAsync(PlanViewModel viewModel, WorkoutModel model);
    }
}
