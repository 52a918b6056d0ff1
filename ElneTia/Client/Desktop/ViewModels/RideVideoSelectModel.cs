/*
 * Pairs a workout model with a player factory delegate, both required when constructing, so
 * callers read the model and request players on demand.
 */
using System;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideVideoSelectModel
    {
        private readonly Func<IWorkoutPlayer> _createPlayer;

        public RideVideoSelectModel(IWorkoutModel workoutModel, Func<IWorkoutPlayer> createPlayer)
        {
            // Both arguments are checked before any field is assigned.
            if (createPlayer == null)
            {
                throw new ArgumentNullException(nameof(createPlayer));
            }

            if (workoutModel == null)
            {
                throw new ArgumentNullException(nameof(workoutModel));
            }

            _createPlayer = createPlayer;
            WorkoutModel = workoutModel;
        }

        public IWorkoutModel WorkoutModel { get; }

        /// <summary>
        /// Calls the delegate on each call, so whether players are new or shared depends on the
        /// supplied factory.
        /// </summary>
        public IWorkoutPlayer CreatePlayer()
        {
            return _createPlayer();
        }
    }
}
