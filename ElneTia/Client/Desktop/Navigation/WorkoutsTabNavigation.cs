/*
 * Opens a chosen workout in its own modal. The one path is built in the constructor and reused by
 * SelectWorkout for each selection.
 */
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class WorkoutsTabNavigation<TViewModel> : NavigationModule<TViewModel>, IWorkoutsTabNavigation<TViewModel> where TViewModel : BaseViewModel
	{
		private readonly IPathInvokable<TViewModel, Models.WorkoutModel> _selectWorkout;

		/// <summary>
		/// The workout model passed in becomes the modal's model unchanged.
		/// </summary>
		public System.Threading.Tasks.Task SelectWorkout(TViewModel viewModel, Models.WorkoutModel model) => _selectWorkout.Invoke(viewModel, model);

		public WorkoutsTabNavigation( IAccessor accessor ) : base( accessor )
		{
			_selectWorkout = As<Models.WorkoutModel>()
				.Show<WorkoutViewModel>()
				.ByItself()
				.In( RegionNames.Modal )
				.WithModel( m => m );
		}
	}
}
