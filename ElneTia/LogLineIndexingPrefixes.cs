/*
 * Maps an optional indexing choice onto a two-character log line prefix: true gives "+ ", false
 * gives "- " and null gives "? ". AllPrefixes lists all three in that order.
 */
namespace ElneTia
{
    public class LogLineIndexingPrefixes
    {
        public static readonly string ShouldIndexPrefix = "+ ";
        public static readonly string ShouldNotIndexPrefix = "- ";
        public static readonly string IndexLegacyPrefix = "? ";

        public static readonly string[] AllPrefixes = {ShouldIndexPrefix, ShouldNotIndexPrefix, IndexLegacyPrefix};

        public static string ChoosePrefixWhenIndexing(bool? indexWithLogEntries)
        {
            if (indexWithLogEntries == null)
            {
                return IndexLegacyPrefix;
            }

            return indexWithLogEntries == true ? ShouldIndexPrefix : ShouldNotIndexPrefix;
        }
    }
}
