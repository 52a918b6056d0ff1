/*
 * Holds two optional identifiers, a Guid and an int, both nullable.
 */
using System;

namespace ElneTia.Model.V1
{
	public class CurrentPlanModel
	{
		public Guid? Id { get; set; }

		public int? PlanId { get; set; }
	}
}
