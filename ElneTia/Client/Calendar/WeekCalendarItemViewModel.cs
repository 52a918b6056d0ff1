/*
 * Calendar item for one week that collects its day items and summarizes their durations and TSS.
 * Days are added with AddDay, and RecalculateSummary must run afterwards to rebuild
 * DurationTargets and TssTargets. Until it first runs both are null, and AddDay calls after it
 * leave them stale.
 */
using ElneTia.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Client.Calendar
{
    public class WeekCalendarItemViewModel : ICalendarItem
    {
        public string ItemType => "week";

        public bool IsDayItem => false;

        public bool IsWeekItem => true;

        public List<DayCalendarItemViewModel> Days { get; } = new List<DayCalendarItemViewModel>();

        public WeekCalendarItemViewModel(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }

        public bool IsToday { get; set; }

        public bool IsFirstDayItemForDay { get; set; }

        public WeekCalendarItemDurationTargetsViewModel DurationTargets { get; set; }

        public WeekCalendarItemTssTargetsViewModel TssTargets { get; set; }

        /// <summary>
        /// Passes Monday as the first day of the week to WeekOfYear.
        /// </summary>
        public int WeekNumber => Date.WeekOfYear(DayOfWeek.Monday);

        public void AddDay(DayCalendarItemViewModel dayItem)
        {
            Days.Add(dayItem);
        }

        public void RecalculateSummary()
        {
            // Durations are summed in seconds across all days; e.g. days of 1 h and 30 min give
            // 1:30 actual.
            var fromSeconds = TimeSpan.FromSeconds(Days.Select(day => day.TotalActualDuration.TotalSeconds).Sum());
            var fromSeconds2 = TimeSpan.FromSeconds(Days.Select(day => day.TotalPrescribedDuration.TotalSeconds).Sum());
            DurationTargets = new WeekCalendarItemDurationTargetsViewModel(fromSeconds, fromSeconds2);
            // With no days, every total is 0, so the targets show "00:00 / 00:00" and "00 / 00".
            var actualTss = Days.Select(day => day.TotalActualTss).Sum();
            var prescribedTss = Days.Select(day => day.TotalPrescribedTss).Sum();
            TssTargets = new WeekCalendarItemTssTargetsViewModel(actualTss, prescribedTss);
        }

        public void Dispose()
        {
        }
    }
}
