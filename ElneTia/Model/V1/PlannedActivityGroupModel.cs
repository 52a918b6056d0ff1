/*
 * Data-only group record with an id, timestamps, a member id and a Data payload typed as object.
 */
using System;

namespace ElneTia.Model.V1
{
	public class PlannedActivityGroupModel
	{
		public Guid Id { get; set; }

		public DateTime Created { get; set; }

		public object Data { get; set; }

		public int MemberId { get; set; }

		public DateTime Updated { get; set; }
	}
}
