/*
 * Holds one trainer record: id, type, optional parent id, name, description, update time and sort
 * order. It also carries four coefficients that TrainerExtensions evaluates as a cubic in speed,
 * in miles per hour, to estimate power.
 */
using System;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
	[PreserveAttribute(AllMembers = true)]
	public class Trainer : IEntity<int>, ITrainer
	{
		public virtual int Id { get; set; }

		public int Type { get; set; }

		public int? ParentId { get; set; }

		public string Name { get; set; }

		public double CoefficentA { get; set; }

		public double CoefficentB { get; set; }

		public double CoefficentC { get; set; }

		public double CoefficentD { get; set; }

		public string Description { get; set; }

		public DateTime Updated { get; set; }

		public double SortOrder { get; set; }
	}

}
