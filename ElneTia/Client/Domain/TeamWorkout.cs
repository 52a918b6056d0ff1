/*
 * Link row pairing a team with a workout, with an update time, under a database-assigned id.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class TeamWorkout : IEntity<int>
    {
        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// TeamId and WorkoutId form one unique composite index, so a team can hold a given workout
        /// only once. A duplicate insert fails.
        /// </summary>
        [Indexed(Name = "idx_TeamWorkout_TeamId", Order = 0, Unique = true)]
        public int TeamId { get; set; }

        [Indexed(Name = "idx_TeamWorkout_TeamId", Order = 1, Unique = true)]
        public int WorkoutId { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties
    }
}
