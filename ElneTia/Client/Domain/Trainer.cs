/*
 * Trainer row: type, optional parent, name, four coefficients, description, sort position and
 * update time. It also implements ITrainer.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class Trainer : IEntity<int>, IUpdatable, ITrainer
    {
        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        public int Type { get; set; }

        /// <summary>
        /// ParentId and Name form one unique composite index, so two trainers under the same parent
        /// cannot share a name. SQLite treats NULLs as distinct in unique indexes, so rows with a
        /// null ParentId are not held to unique names.
        /// </summary>
        [Indexed(Name = "idx_Trainer_ParentIdName", Order = 0, Unique = true)]
        public int? ParentId { get; set; }

        [Indexed(Name = "idx_Trainer_ParentIdName", Order = 1, Unique = true)]
        public string Name { get; set; }

        /// <summary>
        /// The four coefficients are stored as given; this class applies no formula to them.
        /// </summary>
        public double CoefficentA { get; set; }

        public double CoefficentB { get; set; }

        public double CoefficentC { get; set; }

        public double CoefficentD { get; set; }

        public string Description { get; set; }

        public DateTime Updated { get; set; }

        public double SortOrder { get; set; }

        #endregion properties
    }
}
