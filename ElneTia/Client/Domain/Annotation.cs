/*
 * A persisted annotation keyed by a string Id, holding a date, an optional time of day, a duration
 * in seconds, an owner id, a style index and text.
 */
namespace ElneTia.Client.Domain
{
	using System;
	using System.Collections.Generic;
	using SQLite;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Attributes;
	using PreserveAttribute = ElneTia.Interfaces.Attributes.PreserveAttribute;

	[Preserve(AllMembers = true)]
	public class Annotation : IEntity<string>, IUpdatable
	{
		[PrimaryKey]
		public string Id { get; set; }

		public DateTime Created { get; set; }

		public DateTime Updated { get; set; }

		public DateTime Date { get; set; }

		public int? TimeOfDay { get; set; }

		public int Duration { get; set; }

		public int MemberId { get; set; }

		public Guid? PlannedActivityGroupId { get; set; }

		public byte StyleIndex { get; set; }

		public string Text { get; set; }

		public string Title { get; set; }

		public IEnumerable<DateTime> DayRange
		{
			get
			{
				// Partial days are dropped. For example, Duration 172800 is 2 days and yields Date
				// and Date plus one day, while any Duration under 86400 yields no days.
				var extent = TimeSpan.FromSeconds(Duration);
				var days = (int)extent.TotalDays;
				for (var i = 0; i < days; ++i)
				{
					yield return Date.Date.AddDays(i);
				}
			}
		}

		/// <summary>
		/// Annotations tied to a planned activity group are read-only.
		/// </summary>
		public bool IsEditable => !PlannedActivityGroupId.HasValue;
	}
}
