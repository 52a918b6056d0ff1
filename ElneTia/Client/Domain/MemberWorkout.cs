/*
 * Per-member state for one workout: a favorite flag and a video path, stored under a
 * database-assigned id.
 */
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class MemberWorkout : IEntity<int>
    {
        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public bool IsFavorite { get; set; }

        /// <summary>
        /// MemberId and WorkoutId form one unique composite index, so each member can have at most
        /// one row per workout. Inserting a duplicate pair fails with a constraint error.
        /// </summary>
        [Indexed(Name = "idx_MemberWorkout_MemberIdWorkoutIdName", Order = 0, Unique = true)]
        public int MemberId { get; set; }

        [Indexed(Name = "idx_MemberWorkout_MemberIdWorkoutIdName", Order = 1, Unique = true)]
        public int WorkoutId { get; set; }

        public string VideoPath { get; set; }

        #endregion properties
    }
}
