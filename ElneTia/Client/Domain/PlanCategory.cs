/*
 * Plan category row: names, description, audience text, colour, a set of integer zone fields, a
 * duration, an optional parent and a sort position. A specialty is also exposed; DomainHelpers
 * derives it from Id alone rather than reading it from any stored column.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class PlanCategory : IEntity<int>, IUpdatable
    {
        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Description { get; set; }

        public string ForRidersWho { get; set; }

        public string Color { get; set; }

        /// <summary>
        /// The six zone fields are plain integers; this class does not check their range or how
        /// they relate to each other.
        /// </summary>
        public int EnduranceZone { get; set; }

        public int SustainedPowerZone { get; set; }

        public int ThresholdZone { get; set; }

        public int V02MaxZone { get; set; }

        public int HighPowerZone { get; set; }

        public int BurstPowerZone { get; set; }

        public int Duration { get; set; }

        /// <summary>
        /// Nullable, so a category may have no parent.
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// A double sort key, so entries can be ordered between existing values without
        /// renumbering.
        /// </summary>
        public double SortOrder { get; set; }

        public DateTime Updated { get; set; }

        /// <summary>
        /// Returns an enum that matches the category's Specialty value
        /// </summary>
        public PlanCategorySpecialty UnreliableSpecialty => DomainHelpers.GetSpecialtyByCategoryId(Id);

        #endregion properties
    }
}
