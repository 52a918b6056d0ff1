/*
 * Link row attaching a workout tag to a workout, with an optional sort position and an update
 * time. The integer id is assigned by the caller.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class WorkoutWorkoutTag : IEntity<int>, IUpdatable
    {
        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Nullable, so a link may carry no position at all.
        /// </summary>
        public int? SortOrder { get; set; }
        public int WorkoutTagId { get; set; }

        public int WorkoutId { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties
    }
}
