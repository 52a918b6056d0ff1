/*
 * Holds a single shared readonly string exposed as AccountStoreServiceId.
 */
namespace ElneTia.Client.WellKnown
{
    public class Strings
    {
        public static readonly string AccountStoreServiceId = "ElneTia";
    }
}
