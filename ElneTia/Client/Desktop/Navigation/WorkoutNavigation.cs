/*
 * Opens a workout in the ride area or a modal by picking one of several navigation paths that are
 * built once, in the constructor, through the base class's fluent builder. LoadAsync chooses a
 * path at call time from two checks. The first is whether RideModelCache.Current already holds a
 * ride. The second is whether the workout needs a video chosen first. Players are not made when a
 * path is built. They are made through a factory that each model receives as a delegate, or that
 * runs when the ride path's model is built.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	/// <summary>
	/// Handles navigation related to <see cref="WorkoutViewModel" />.
	/// </summary>
	public class WorkoutNavigation : NavigationModule<WorkoutViewModel>, INavigatesToRide
	{
		private readonly IPathInvokable<WorkoutViewModel, Unit> _resumePath;
		private readonly IPathInvokable<WorkoutViewModel, Unit> _rideInProgressPath;
		private readonly IPathInvokable<WorkoutViewModel, Unit> _ridePath;
		private readonly IPathInvokable<WorkoutViewModel, Unit> _rideVideoSelectPath;
		private readonly IPathInvokable<WorkoutViewModel, WorkoutModel> _otherWorkoutPath;

		/// <summary>
		/// Each path is configured here but only runs when Invoke is called on it, so the model
		/// lambdas see the view model passed at that moment.
		/// </summary>
		public WorkoutNavigation( IAccessor accessor ) : base( accessor )
		{
			_otherWorkoutPath = As<WorkoutModel>()
				.Show<WorkoutViewModel>()
				.ByItself()
				.In( RegionNames.Modal )
				.WithModel( m => m );

			// The player is handed over as a factory so it is created only if the user goes on
			// from video selection.
			_rideVideoSelectPath = As()
				.Show<RideVideoSelectViewModel>()
				.In( RegionNames.Ride )
				.WithModel( ( viewModel, _ ) =>
					new RideVideoSelectModel( viewModel.Model, () => CreatePlayer( viewModel.Model ) ) );

			_ridePath = As()
				.Show<RideViewModel>()
				.In( RegionNames.Ride )
				.WithModel( ( viewModel, _ ) =>
				{
					// A new ride model replaces whatever the cache holds. This path is reached
					// only when no ride is current.
					var model = RideModelCache.CreateFor( CreatePlayer( viewModel.Model ) );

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

			// Reuses the cached ride model as is, so the ride continues with its existing player
			// instead of starting a new one.
			_resumePath = As()
				.Show<RideViewModel>()
				.In( RegionNames.Ride )
				.WithModel( ( viewModel, _ ) => RideModelCache.Current );

			// Shown as a notification when another ride is active. It gets both the current ride
			// and this workout, plus a deferred player factory in case the user switches.
			_rideInProgressPath = As()
				.Show<RideInProgressViewModel>()
				.In( RegionNames.Notification )
				.ByItself()
				.WithModel( ( viewModel, _ ) => new RideInProgressModel( RideModelCache.Current, viewModel.Model, () => CreatePlayer( viewModel.Model ) ) );
		}

		public async Task LoadAsync( WorkoutViewModel viewModel )
		{
			if( viewModel == null )
			{
				throw new ArgumentNullException( nameof( viewModel ) );
			}

			// A current ride takes priority. If this workout is the one in progress, the ride view
			// is shown again; otherwise the user is told another ride is running.
			if( RideModelCache.Current != null )
			{
				await ( viewModel.IsInProgress ? _resumePath : _rideInProgressPath )
					.Invoke( viewModel, Unit.Default );
			}
			else
			{
				// With no ride active, video selection comes before the ride only when
				// RequiresVideoSelection says so.
				await ( this.RequiresVideoSelection( viewModel.Model ) ? _rideVideoSelectPath : _ridePath )
					.Invoke( viewModel, Unit.Default );
			}
		}

		/// <summary>
		/// The factory is resolved on each call, not cached, and builds the player from the workout
		/// definition.
		/// </summary>
		private IWorkoutPlayer CreatePlayer( WorkoutModel model )
		{
			var factory = this.GetDependency<IWorkoutPlayerFactory>();
			return factory.Create( model.Workout );
		}

		public async Task LoadOtherWorkout( WorkoutViewModel origin, WorkoutModel destination )
		{
			await _otherWorkoutPath.Invoke( origin, destination );
		}
	}
}
