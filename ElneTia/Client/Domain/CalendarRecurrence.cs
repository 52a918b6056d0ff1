/*
 * A persisted recurrence rule keyed by a string Id. It holds a recur type and interval, week days,
 * a start date, an optional end date or occurrence count, a template type with its data string and
 * the owning member id, along with creator and modifier ids and timestamps.
 */
namespace ElneTia.Client.Domain
{
	using System;
	using SQLite;
	using ElneTia.Interfaces;
	using ElneTia.Model.Enums;

	public class CalendarRecurrence : IEntity<string>, IUpdatable
	{
		[PrimaryKey]
		public string Id { get; set; }

		public DateTime Created { get; set; }

		public int CreatorId { get; set; }

		public DateTime Updated { get; set; }

		public int? ModifierId { get; set; }

		public RecurType RecurType { get; set; }

		public int RecurEvery { get; set; }

		public WeekDays WeekDays { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public int? Occurrences { get; set; }

		public RecurrenceTemplateType TemplateType { get; set; }

		public string DataTemplate { get; set; }

		public int MemberId { get; set; }

		public string ExcludedIndices { get; set; }
	}
}
