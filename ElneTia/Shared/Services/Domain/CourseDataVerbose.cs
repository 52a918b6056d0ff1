/*
 * Same sample shape as CourseData, but the FTP percent is kept as a float.
 */
using ElneTia.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
    public class CourseDataVerbose : ICourseDataVerbose
    {
        public int Seconds { get; set; }

        public float FtpPercent { get; set; }
    }
}
