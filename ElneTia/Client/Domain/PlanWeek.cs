/*
 * Row for one week of a plan: name, description, tips and sort position, stored under a
 * database-assigned id and tied to a plan by PlanId.
 */
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class PlanWeek : IEntity<int>
    {
        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int PlanId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Tips { get; set; }

        /// <summary>
        /// Sort key within the plan.
        /// </summary>
        public double SortOrder { get; set; }

        #endregion properties
    }
}
