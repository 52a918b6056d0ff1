/*
 * Row grouping planned activities for a member. It holds a string Id, an opaque Data string,
 * creation and update times, an IsNew flag and synchronization state.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class PlannedActivityGroup : IEntity<string>, ICreatable, IUpdatable, ISynchronizable
    {
        #region properties

        /// <summary>
        /// A string key without AutoIncrement, so callers assign the id.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }

        #region ICreatable members

        public DateTime Created { get; set; }

        #endregion ICreatable members

        /// <summary>
        /// This class stores Data as-is and does not parse or validate its format.
        /// </summary>
        public string Data { get; set; }

        #region IUpdatable members

        public DateTime Updated { get; set; }

        #endregion IUpdatable members

        public int MemberId { get; set; }

        #region IDeletable members

        /// <summary>
        /// A flag kept on the row alongside SynchronizationState.
        /// </summary>
        public bool IsNew { get; set; }

        #endregion IDeletable members

        #region ISynchronizable members

        public SynchronizationState SynchronizationState { get; set; }

        #endregion ISynchronizable members

        #endregion properties
    }
}
