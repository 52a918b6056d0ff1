/*
 * Describes a course interval by its start and end ticks, name and flags, and a start target given
 * as a percent of FTP.
 */
using ElneTia.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
    public class CourseIntervalData : ICourseIntervalData
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Name { get; set; }
        public bool IsFake { get; set; }
        public bool TestInterval { get; set; }
        public double StartTargetPowerPercent { get; set; }
    }
}
