/*
 * Calendar entry for a member's activity, stored under a string primary key. It keeps the planned
 * values (date, optional time of day, distance, duration, stress estimate, optional workout) next
 * to nullable Actual* counterparts. It also carries creation, update, deletion, newness and
 * synchronization markers for the interfaces it implements, plus an optional group id.
 */
using System;
using SQLite;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class PlannedActivity : IEntity<string>, IUpdatable, ICreatable, IDeletable, ISynchronizable, IPlannedActivity
    {
        #region properties

        /// <summary>
        /// No AutoIncrement on a string key, so the id must be set before insert.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Nullable, so an activity can have a date with no time of day.
        /// </summary>
        public int? TimeOfDay { get; set; }

        public double? Distance { get; set; }

        public int Duration { get; set; }

        public int MemberId { get; set; }

        /// <summary>
        /// The internal setter lets code outside this assembly read PlanIndex but not assign it.
        /// </summary>
        public int PlanIndex { get; internal set; }

        /// <summary>
        /// A nullable Guid, whereas PlannedActivityGroup keys are strings, so any comparison
        /// between them needs a conversion.
        /// </summary>
        public Guid? PlannedActivityGroupId { get; set; }

        #region ICreatable members

        public DateTime Created { get; set; }

        #endregion ICreatable members

        public int CreatorId { get; set; }

        #region IUpdatable members

        public DateTime Updated { get; set; }

        #endregion IUpdatable members

        #region IDeletable members

        public bool IsNew { get; set; }

        #endregion IDeletable members

        public bool IsDeleted { get; set; }

        #region ISynchronizable members

        /// <summary>
        /// Per-row synchronization state, read and set through ISynchronizable.
        /// </summary>
        public SynchronizationState SynchronizationState { get; set; }

        #endregion ISynchronizable members

        public bool IsManualComplete { get; set; }

        public string Name { get; set; }

        public string Notes { get; set; }

        public RacePriority RacePriority { get; set; }

        public StressEstimateType StressEstimateType { get; set; }

        /// <summary>
        /// Decimal keeps the estimate exact; ActualStressEstimateValue uses the same type.
        /// </summary>
        public decimal StressEstimateValue { get; set; }

        public ActivityType Type { get; set; }

        /// <summary>
        /// Null when no workout is attached. WorkoutRecordId is a string, matching the string Id
        /// type of WorkoutRecord.
        /// </summary>
        public int? WorkoutId { get; set; }

        public string WorkoutRecordId { get; set; }

        /// <summary>
        /// Like PlanIndex, this can only be assigned from inside this assembly.
        /// </summary>
        public DateTime? ActualDate { get; internal set; }

        /// <summary>
        /// The remaining Actual* fields are nullable, so null means no actual value is stored.
        /// </summary>
        public double? ActualDistance { get; set; }

        public int? ActualDuration { get; set; }

        public string ActualNotes { get; set; }

        public StressEstimateType? ActualStressEstimateType { get; set; }

        public decimal? ActualStressEstimateValue { get; set; }

        #endregion properties
    }
}
