/*
 * A pair of optional ids that is read-only from outside; IsCurrentlyOnPlan depends only on Id,
 * whatever PlanId holds.
 */
namespace ElneTia.Client.Domain
{
	using System;

	public class CurrentPlan
	{
		public CurrentPlan(Guid? id, int? planId)
		{
			Id = id;
			PlanId = planId;
		}

		public Guid? Id { get; private set; }

		public bool IsCurrentlyOnPlan => Id.HasValue;

		public int? PlanId { get; private set; }
	}
}
