/*
 * Workout tag row: the tag text, the owning member id and an update time, keyed by an integer id
 * that the caller assigns.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class WorkoutTag : IEntity<int>, IUpdatable
    {
        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Member that owns the tag.
        /// </summary>
        public int MemberId { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties
    }
}
