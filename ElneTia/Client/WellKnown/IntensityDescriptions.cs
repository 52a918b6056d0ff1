/*
 * Display labels for five intensity levels; the fields are in alphabetical order, so their order
 * implies no ranking.
 */
namespace ElneTia.Client.WellKnown
{
    public static class IntensityDescriptions
    {
        public static readonly string Hard = "Hard";
        public static readonly string Insane = "Insane";
        public static readonly string Intense = "Intense";
        public static readonly string Moderate = "Moderate";
        public static readonly string Recovery = "Recovery";
    }
}
