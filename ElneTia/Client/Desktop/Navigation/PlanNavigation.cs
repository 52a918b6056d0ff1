/*
 * Routes from a plan view either to the workouts view in the main region or to a single workout in
 * the modal region. Each route uses a path built once in the constructor.
 */
using System.Reactive;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class PlanNavigation : NavigationModule<PlanViewModel>, IPlanNavigation
	{
		private readonly IPathInvokable<PlanViewModel, Unit> _navigateToWorkoutsPath;
		private readonly IPathInvokable<PlanViewModel, WorkoutModel> _workoutPath;

		public PlanNavigation(IAccessor accessor) : base(accessor)
		{
			// OnNavigating runs CloseModal before the workouts view is shown. After it is shown,
			// OnNavigated resets the target's TabIndex to 0, so the view opens on its first tab
			// even when ReuseIfExists hands back an existing instance.
			_navigateToWorkoutsPath = As()
				.OnNavigating(_ => CloseModal())
				.Show<WorkoutsViewModel>()
				.In(RegionNames.Main)
				.ReuseIfExists(true)
				.WithModel(_ => null)
				.OnNavigated((_, targetViewModel) => targetViewModel.TabIndex = 0)
				.WithModel(m => m);

			_workoutPath = As<WorkoutModel>()
				.Show<WorkoutViewModel>()
				.In(RegionNames.Modal)
				.WithModel(m => m);
		}

		private void CloseModal()
		{
			// The notification region is closed before the modal one. The null-conditional calls
			// make either step a no-op when that region has no closeable behavior.
			PresentationEngine.GetBehavior<ICloseableBehavior>(RegionNames.Notification)?.Close();
			PresentationEngine.GetBehavior<ICloseableBehavior>(RegionNames.Modal)?.Close();
		}

		public Task NavigateToWorkoutsAsync(PlanViewModel viewModel)
		{
			return _navigateToWorkoutsPath.Invoke(viewModel, Unit.Default);
		}

		public Task NavigateToWorkoutAsync(PlanViewModel viewModel, WorkoutModel model)
		{
			return _workoutPath.Invoke(viewModel, model);
		}
	}
}
