/*
 * Placeholder metric text; Default takes the value of Dashes once, at type initialization.
 */
namespace ElneTia.Client
{
    public static class MetricPlaceholders
    {
        public static string Dashes = "---";
        public static string Default = Dashes;
    }
}
