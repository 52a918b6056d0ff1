/*
 * Holds the scan options and prints them back as console flags. -AutoConnect is left out when it
 * is null or empty, e.g. "-Action on".
 */
namespace ElneTia.Devices.Commands
{
    public class ScanArgs
    {
        public virtual string Action { get; set; }
        public virtual string AutoConnect { get; set; }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(AutoConnect))
            {
                return $"-Action {Action}";
            }
            return $"-Action {Action} -AutoConnect {AutoConnect}";
        }
    }
}
