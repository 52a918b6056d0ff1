/*
 * Declares how CourseIntervalData arrays are built from existing course or recorded intervals
 * combined with course data.
 */
using System.Collections.Generic;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Shared.Services.Interfaces
{
    public interface IFakeIntervalService
    {
        CourseIntervalData[] Generate(ICollection<CourseIntervalData> intervalData, CourseData[] courseData);
        CourseIntervalData[] Generate(ICollection<IntervalData> intervalData, CourseData[] courseData);
    }
}
