/*
 * Holds one process-wide true-or-false value behind a static property, with no logic attached to
 * reading or writing it.
 */
namespace ElneTia.Client.Services
{
    public static class MemberNeedsPushingFlag
    {
        public static bool Value { get; set; } 
    }
}
