/*
 * Data-only record holding ids, timestamps, a date with an optional time of day and a duration, a
 * member id, an optional group id, a style index and text.
 */
using System;

namespace ElneTia.Model.V1
{
	public class AnnotationModel
	{
		public Guid Id { get; set; }

		public DateTime Created { get; set; }

		public DateTime Updated { get; set; }

		public DateTime Date { get; set; }

		public TimeSpan? TimeOfDay { get; set; }

		public TimeSpan Duration { get; set; }

		public int MemberId { get; set; }

		public Guid? PlannedActivityGroupId { get; set; }

		public byte StyleIndex { get; set; }

		public string Text { get; set; }

		public string Title { get; set; }
	}
}
