/*
 * Display labels for seven training zones as readonly strings; SweetSpot and Vo2Max differ from
 * their field names in spacing or capitalization.
 */
namespace ElneTia.Client.WellKnown
{
    public static class ZoneDescriptions
    {
        public static readonly string Anaerobic = "Anaerobic";
        public static readonly string Endurance = "Endurance";
        public static readonly string Sprint = "Sprint";
        public static readonly string SweetSpot = "Sweet Spot";
        public static readonly string Tempo = "Tempo";
        public static readonly string Threshold = "Threshold";
        public static readonly string Vo2Max = "VO2 Max";
    }
}
