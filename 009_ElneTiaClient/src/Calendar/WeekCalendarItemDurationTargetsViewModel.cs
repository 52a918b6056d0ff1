using System;

namespace ElneTia.Client.Calendar
{
    public class WeekCalendarItemDurationTargetsViewModel : TargetsViewModel<TimeSpan>
    {
        public WeekCalendarItemDurationTargetsViewModel(TimeSpan actual, TimeSpan prescribed) : base(actual, prescribed)
        {
        }

        /// <summary>
        /// The hh format shows hours within a day, so 26 h 5 min appears as "02:05".
        /// </summary>
        public override string FormattedValue => Actual.ToString(@"hh\:mm") + " / " + Prescribed.ToString(@"hh\:mm");
    }
}
