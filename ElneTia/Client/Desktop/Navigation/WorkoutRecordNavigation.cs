/*
 * Navigates from a workout record view model to deletion, career notes, or a ride. The ride can
 * either resume the record itself or start its underlying workout again. Paths are built once in
 * the constructor. ResumeAsync and RideAsync share the same choice order. An active ride in
 * RideModelCache.Current wins first, then a required video selection, then the plain ride. The
 * resume and ride variants differ only in which player factory they use. CreateResumePlayer builds
 * from the record, and CreateRidePlayer builds from its workout.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	/// <summary>
	/// TViewModel must expose the IWorkoutRecordViewModel members, such as Model and IsVideo, that
	/// the path lambdas read.
	/// </summary>
	public class WorkoutRecordNavigation<TViewModel> : NavigationModule<TViewModel>, INavigatesToRide where TViewModel : BaseViewModel, IWorkoutRecordViewModel
	{
		private readonly IPathInvokable<TViewModel, Unit> _deletePath;
		private readonly IPathInvokable<TViewModel, Unit> _resumeInProgressPath;
		private readonly IPathInvokable<TViewModel, Unit> _resumePath;
		private readonly IPathInvokable<TViewModel, Unit> _resumeSelectVideoPath;
		private readonly IPathInvokable<TViewModel, Unit> _rideInProgressPath;
		private readonly IPathInvokable<TViewModel, Unit> _ridePath;
		private readonly IPathInvokable<TViewModel, Unit> _rideSelectVideoPath;
		private readonly IPathInvokable<TViewModel, Unit> _showCareerNotesPath;
		/// <summary>
		/// Filled on first use of WorkoutModelCache and kept afterwards.
		/// </summary>
		private IModelCache<WorkoutModel> _workoutModelCache;

		public WorkoutRecordNavigation( IAccessor accessor ) : base( accessor )
		{
			_deletePath = As()
				.Show<WorkoutRecordDeletionViewModel>()
				.In( RegionNames.Notification )
				.ByItself()
				.WithModel( ( viewModel, _ ) =>
					viewModel.Model.WorkoutRecord );

			// Same as the ride video selection path, except that the deferred player resumes the
			// record.
			_resumeSelectVideoPath = As()
				.Show<RideVideoSelectViewModel>()
				.In( RegionNames.Ride )
				.WithModel( ( viewModel, _ ) =>
					new RideVideoSelectModel( viewModel.Model, () => CreateResumePlayer( viewModel.Model ) ) );

			_resumePath = As()
				.Show<RideViewModel>()
				.In( RegionNames.Ride )
				.WithModel( ( viewModel, _ ) =>
				{
					// Like _ridePath below, but the player is built from the stored record, not
					// the workout definition.
					var model = RideModelCache.CreateFor( CreateResumePlayer( viewModel.Model ) );

					if( viewModel.IsVideo )
					{
						model.Mode = RideViewMode.Video;
					}

					return model;
				} )
				.OnNavigated( ( _, targetViewModel ) =>
				{
					//User initiated
					targetViewModel.Model.Player.AllowStart =
						targetViewModel.Model.Player.AllowAutoStart = true;
				} );

			// Passes resume as true, so if the user switches rides from this notification, the new
			// player resumes the record.
			_resumeInProgressPath = As()
				.Show<RideInProgressViewModel>()
				.In( RegionNames.Notification )
				.ByItself()
				.WithModel( ( viewModel, _ ) => CreateRideInProgressModel( viewModel.Model, true ) );

			_rideSelectVideoPath = As()
				.Show<RideVideoSelectViewModel>()
				.In( RegionNames.Ride )
				.WithModel( ( viewModel, _ ) =>
					new RideVideoSelectModel( viewModel.Model, () => CreateRidePlayer( viewModel.Model ) ) );

			_ridePath = As()
				.Show<RideViewModel>()
				.In( RegionNames.Ride )
				.WithModel( ( viewModel, _ ) =>
				{
					var model = RideModelCache.CreateFor( CreateRidePlayer( viewModel.Model ) );

					if( viewModel.IsVideo )
					{
						model.Mode = RideViewMode.Video;
					}

					return model;
				} )
				.OnNavigated( ( _, targetViewModel ) =>
				{
					//User initiated
					targetViewModel.Model.Player.AllowStart =
						targetViewModel.Model.Player.AllowAutoStart = true;
				} );

			_rideInProgressPath = As()
				.Show<RideInProgressViewModel>()
				.In( RegionNames.Notification )
				.ByItself()
				.WithModel( ( viewModel, _ ) => CreateRideInProgressModel( viewModel.Model, false ) );

			// Opens the record in a modal and then runs its notes command at once, so the user
			// lands directly on the notes.
			_showCareerNotesPath = As()
				.Show<WorkoutRecordViewModel>()
				.ByItself()
				.In( RegionNames.Modal )
				.WithModel( ( viewModel, _ ) => viewModel.Model )
				.OnNavigated( ( _, targetViewModel ) => { targetViewModel.NavigateToNotes.ExecuteCommand(); } );
		}

		public IModelCache<WorkoutModel> WorkoutModelCache
		{
			// Resolves the dependency lazily on first access; later reads return the same
			// instance.
			get { return _workoutModelCache ?? ( _workoutModelCache = this.GetDependency<IModelCache<WorkoutModel>>() ); }
		}

		private RideInProgressModel CreateRideInProgressModel( WorkoutRecordModel model, bool resume = false )
		{
			// The player delegate captures the resume flag and runs only when invoked.
			// FindWorkoutModel can yield null when no cached workout matches.
			return new RideInProgressModel( RideModelCache.Current, FindWorkoutModel( model ), () => resume ? CreateResumePlayer( model ) : CreateRidePlayer( model ) );
		}

		private IWorkoutPlayer CreateResumePlayer( WorkoutRecordModel model )
		{
			var factory = this.GetDependency<IWorkoutPlayerFactory>();
			// Built from WorkoutRecord, so playback continues the recorded attempt.
			return factory.Create( model.WorkoutRecord );
		}

		private IWorkoutPlayer CreateRidePlayer( WorkoutRecordModel model )
		{
			var factory = this.GetDependency<IWorkoutPlayerFactory>();
			// Built from Workout, so playback starts the workout fresh.
			return factory.Create( model.Workout );
		}

		private WorkoutModel FindWorkoutModel( WorkoutRecordModel model )
		{
			// Matches on WorkoutId against the cached list. It returns the first match, or null if
			// none.
			return WorkoutModelCache.Data.FirstOrDefault( m => m.Id == model.WorkoutId );
		}

		public Task DeleteAsync( TViewModel viewModel )
		{
			if( viewModel == null )
			{
				throw new ArgumentNullException( nameof( viewModel ) );
			}

			return _deletePath.Invoke( viewModel, Unit.Default );
		}

		public Task ResumeAsync( TViewModel viewModel )
		{
			if( viewModel == null )
			{
				throw new ArgumentNullException( nameof( viewModel ) );
			}

			var path = _resumePath;

			// Checked before video selection. For example, with a ride active and IsVideo set, the
			// in-progress notification is still what appears.
			if( RideModelCache.Current != null )
			{
				path = _resumeInProgressPath;
			}
			else if( this.RequiresVideoSelection( viewModel.Model ) )
			{
				path = _resumeSelectVideoPath;
			}

			return path.Invoke( viewModel, Unit.Default );
		}

		public Task RideAsync( TViewModel viewModel )
		{
			if( viewModel == null )
			{
				throw new ArgumentNullException( nameof( viewModel ) );
			}

			var path = _ridePath;

			// Same order as ResumeAsync: an active ride leads to the notification, a needed video
			// leads to selection, otherwise the ride starts directly.
			if( RideModelCache.Current != null )
			{
				path = _rideInProgressPath;
			}
			else if( this.RequiresVideoSelection( viewModel.Model ) )
			{
				path = _rideSelectVideoPath;
			}

			return path.Invoke( viewModel, Unit.Default );
		}

		public Task ShowCareerNotesAsync( TViewModel viewModel )
		{
			if( viewModel == null )
			{
				throw new ArgumentNullException( nameof( viewModel ) );
			}

			return _showCareerNotesPath.Invoke( viewModel, Unit.Default );
		}
	}
}
