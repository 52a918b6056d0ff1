/*
 * Pairs a TeamWorkout with its TeamModel, exposing ids and team so derived lists can filter on
 * Team and WorkoutId.
 */
using System;
using ReactiveUI;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Desktop.Models
{
    public class TeamMemberWorkoutModel : ReactiveObject
    {
        public TeamMemberWorkoutModel(TeamWorkout teamWorkout, 
            TeamModel teamModel)
        {
            if (teamModel == null) throw new ArgumentNullException(nameof(teamModel));
            if (teamWorkout == null) throw new ArgumentNullException(nameof(teamWorkout));
            TeamModel = teamModel;
            TeamWorkout = teamWorkout;
        }
        /// <summary>
        /// These read through on every access rather than copying values at construction.
        /// </summary>
        public int Id => TeamWorkout.Id;
        public int WorkoutId => TeamWorkout.WorkoutId;
        public Team Team => TeamModel.Team;

        public TeamWorkout TeamWorkout { get; }

        public TeamModel TeamModel { get; }
    }
}
