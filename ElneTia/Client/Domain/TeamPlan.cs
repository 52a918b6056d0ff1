/*
 * Link row pairing a team with a plan, with an update time, under a database-assigned id.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class TeamPlan : IEntity<int>
    {
        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int TeamId { get; set; }

        public int PlanId { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties
    }
}
