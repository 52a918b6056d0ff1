/*
 * Fixed display labels for five duration ranges, from under an hour to three hours or more; the
 * fields are readonly, so they cannot be reassigned.
 */
namespace ElneTia.Client.WellKnown
{
    public static class DurationDescriptions
    {
        public static readonly string LessThanOneHour = "Less than 1hr";
        public static readonly string SixtyToNinetyMinutes = "60 - 90min";
        public static readonly string NinetyMinutesToTwoHours = "90min - 2hrs";
        public static readonly string TwoToThreeHours = "2 - 3hrs";
        public static readonly string ThreeHoursOrMore = "3hrs or more";
    }
}
