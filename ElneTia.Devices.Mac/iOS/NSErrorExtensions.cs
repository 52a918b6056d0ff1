/*
 * Formats an NSError for logs as domain, code and error text, and gives an empty string for null.
 */
using Foundation;

namespace ElneTia.Devices.iOS
{
    public static class NSErrorExtensions
    {
        public static string ToLogString(this NSError error)
        {
            return error == null
                ? ""
                : $"{error.Domain}:{error.Code}:{error}";
        }
    }
}
