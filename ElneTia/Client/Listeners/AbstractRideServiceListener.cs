/*
 * Turns the ride service's stream of current players into three hooks for subclasses: a player
 * appearing, a player going away, and that player's workout finishing. Initialize wires this up
 * and needs a non-null service. The subscription callback keeps the last seen player and its
 * completion subscription as shared state.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Listeners
{
	public abstract class AbstractRideServiceListener : IRideServiceListener
	{
		private IWorkoutPlayer _currentPlayer;
		private IDisposable _currentWorkoutCompletedDisposable;

		public void Initialize(IRideService rideService)
		{
			if (rideService == null)
				throw new ArgumentNullException("rideService");

			rideService.CurrentPlayer.Subscribe(player =>
			{
				if (_currentPlayer == null && player == null)
					return;

				if (_currentPlayer == null && player != null)
				{
					_currentWorkoutCompletedDisposable?.Dispose();
					_currentWorkoutCompletedDisposable = player.WorkoutCompleted.Subscribe(_ => 
						OnWorkoutCompleted(player));
					OnNewPlayer(player);
				}
				else if (_currentPlayer != null && player == null)
				{
					_currentWorkoutCompletedDisposable?.Dispose();
					_currentWorkoutCompletedDisposable = null;
					OnCurrentPlayerCleanedUp(_currentPlayer);
				}

				// Stored after the branches so the cleanup hook above still receives the outgoing
				// player.
				_currentPlayer = player;
			});
		}

		protected virtual void OnNewPlayer(IWorkoutPlayer workoutPlayer)
		{
			
		}

		protected virtual void OnCurrentPlayerCleanedUp(IWorkoutPlayer workoutPlayer)
		{
			
		}

		protected virtual void OnWorkoutCompleted(IWorkoutPlayer workoutPlayer)
		{
			
		}
	}
}
