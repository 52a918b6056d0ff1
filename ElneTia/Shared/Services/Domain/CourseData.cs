/*
 * Holds one course sample: an elapsed second paired with an integer FTP percent.
 */
using ElneTia.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
    public class CourseData : ICourseData
    {
        public int Seconds { get; set; }
        public int FtpPercent { get; set; }
    }
}
