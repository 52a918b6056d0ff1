/*
 * Data-only record of a recurrence: start date, interval count and type, weekday selection,
 * optional end date or occurrence count, excluded indices and a template.
 */
using System;
using ElneTia.Model.Enums;

namespace ElneTia.Model.V1
{
	public class CalendarRecurrenceModel
	{
		public Guid Id { get; set; }

		public DateTime Created { get; set; }

		public int CreatorId { get; set; }

		/// <summary>
		/// Typed as object, so its shape is not fixed here.
		/// </summary>
		public object DataTemplate { get; set; }

		public DateTime? EndDate { get; set; }

		public int[] ExcludedIndices { get; set; }

		public int MemberId { get; set; }

		public int? ModifierId { get; set; }

		public int? Occurrences { get; set; }


		public int RecurEvery { get; set; }

		public RecurType RecurType { get; set; }

		public DateTime StartDate { get; set; }

		public RecurrenceTemplateType TemplateType { get; set; }

		public DateTime Updated { get; set; }

		public WeekDays WeekDays { get; set; }
	}
}
