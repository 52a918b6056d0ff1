/*
 * Shows a week's actual and prescribed TSS, each padded to at least two digits, so 7 and 250 give
 * "07 / 250".
 */
namespace ElneTia.Client.Calendar
{
    public class WeekCalendarItemTssTargetsViewModel : TargetsViewModel<int>
    {
        public WeekCalendarItemTssTargetsViewModel(int actual, int prescribed) : base(actual, prescribed)
        {
        }

        public override string FormattedValue => string.Format("{0:00} / {1:00}", Actual, Prescribed);
    }
}
