/*
 * Bundles what a ride-in-progress notification needs: the ride, its workout and a factory for a
 * workout player. All three are required at construction.
 */
using System;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class RideInProgressModel
	{
		private readonly Func<IWorkoutPlayer> _createPlayer;

		public RideInProgressModel(RideModel rideModel, IWorkoutModel workoutModel, Func<IWorkoutPlayer> createPlayer)
		{
			if (createPlayer == null)
			{
				throw new ArgumentNullException(nameof(createPlayer));
			}
			if (rideModel == null)
			{
				throw new ArgumentNullException(nameof(rideModel));
			}
			if (workoutModel == null)
			{
				throw new ArgumentNullException(nameof(workoutModel));
			}

			this._createPlayer = createPlayer;
			RideModel = rideModel;
			WorkoutModel = workoutModel;
		}

		public RideModel RideModel { get; }
		public IWorkoutModel WorkoutModel { get; }

		public IWorkoutPlayer CreatePlayer()
		{
			// Each call invokes the factory again, so whether a fresh player results depends on
			// the supplied delegate.
			return _createPlayer();
		}
	}
}
