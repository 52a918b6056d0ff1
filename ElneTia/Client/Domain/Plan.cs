/*
 * Training plan row: category id, descriptive text, short name, colour and sort position, with an
 * update time for change tracking.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class Plan : IEntity<int>, IUpdatable
    {
        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        public int CategoryId { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Color { get; set; }

        /// <summary>
        /// A double, so an item can be placed between two others (e.g. 1.5 between 1 and 2) without
        /// renumbering.
        /// </summary>
        public double SortOrder { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties
    }
}
