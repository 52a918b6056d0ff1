using System;

namespace ElneTia.Client.Calendar
{
    public class WeekCalendarItemDurationTargetsViewModel : TargetsViewModel<TimeSpan>
    {
        public WeekCalendarItemDurationTargetsViewModel(TimeSpan actual, TimeSpan prescribed) : base(actual, prescribed)
        {
        }

        /// <summary>
        /// Hours are shown as total hours, so 26 h 5 min appears as "26:05".
        /// </summary>
        public override string FormattedValue => FormatHours(Actual) + " / " + FormatHours(Prescribed);

        private static string FormatHours(TimeSpan span) => ((int)span.TotalHours).ToString("00") + ":" + Math.Abs(span.Minutes).ToString("00");
    }
}
