/*
 * Describes a trainer model: id, type, optional parent id, name, four coefficients, description,
 * update time and a fractional sort order.
 */
using System;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Shared.Services.Interfaces
{
	public interface ITrainer
	{
		int Id { get; set; }

		int Type { get; set; }

		int? ParentId { get; set; }

		string Name { get; set; }

		double CoefficentA { get; set; }

		double CoefficentB { get; set; }

		double CoefficentC { get; set; }

		double CoefficentD { get; set; }

		string Description { get; set; }

		DateTime Updated { get; set; }

		double SortOrder { get; set; }
	}
}
