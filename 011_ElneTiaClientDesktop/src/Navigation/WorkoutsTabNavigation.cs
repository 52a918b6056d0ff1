using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	/// <summary>
	/// Opening a workout from the tab shows it alone in the modal region, with the selected model
	/// passed through unchanged.
	/// </summary>
	public class WorkoutsTabNavigation<TViewModel> : NavigationModule<TViewModel>, IWorkoutsTabNavigation<TViewModel> where TViewModel : BaseViewModel
	{
		public IPathInvokable<TViewModel, Models.WorkoutModel> SelectWorkout { get; }

		public WorkoutsTabNavigation( IAccessor accessor ) : base( accessor )
		{
			SelectWorkout = As<Models.WorkoutModel>()
				.Show<WorkoutViewModel>()
				.ByItself()
				.In( RegionNames.Modal )
				.WithModel( m => m );
		}
	}
}
