/*
 * Lengthens a workout timeline by Duration seconds at Start, or with Undo shortens it by the same
 * amount. GenerateNewCourseData rebuilds the power points and GenerateNewCourseIntervalData
 * rebuilds the interval bounds, both by the same rule: entries before Start are kept and later
 * ones move. Both return new lists, or the input list itself when Applied is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Extensions
{
    public static class ExtendIntervalExtensions
    {
        public static List<ICourseData> GenerateNewCourseData(this IExtendInterval extendInterval,
            List<ICourseData> courseData)
        {
            // Already applied, so the same list instance is returned unchanged.
            if (extendInterval.Applied) return courseData;
            // At least one point must lie at or after Start, or there would be nothing to move.
            if (!courseData.Any(x => x.Seconds >= extendInterval.Start))
                throw new ArgumentException("No course found after append");

            var newCourseData = new List<ICourseData>();
            var hasChanged = false;

            // Holds the FtpPercent of the previous point; it stays -1 when Start is at or before
            // the first point.
            var ftpPercent = -1;

            if (extendInterval.Undo)
            {
                for (var i = 0; i < courseData.Count; i++)
                {
                    var c = courseData[i];
                    if (c.Seconds < extendInterval.Start)
                    {
                        newCourseData.Add(c);
                        ftpPercent = c.FtpPercent;
                        continue;
                    }

                    // Every point after the first one at or after Start moves back by Duration.
                    if (hasChanged)
                    {
                        newCourseData.Add(new CourseData
                            {Seconds = c.Seconds - extendInterval.Duration, FtpPercent = c.FtpPercent});
                        ftpPercent = c.FtpPercent;
                        continue;
                    }

                    hasChanged = true;
                    //check that we have a goer to hit, and that it's not the first 2 seconds on a ramp start
                    if (ftpPercent != c.FtpPercent)
                    {
                        // Reverses the three points an extension adds at a step. For example,
                        // extending 90(50%), 100(70%), 110(70%) at Start 100 by 30 gives 90, 100,
                        // 100, 130, 140. Undo then keeps 100, skips the duplicate 100 and the 130,
                        // and shifts 140 back to 110.
                        newCourseData.Add(c);
                        i += 2;
                        ftpPercent = c.FtpPercent;
                        continue;
                    }

                    // With no step change, the point moves back like the later ones, shortening
                    // the flat stretch before it.
                    newCourseData.Add(new CourseData
                        {Seconds = c.Seconds - extendInterval.Duration, FtpPercent = c.FtpPercent});
                    ftpPercent = c.FtpPercent;
                }
            }
            else
            {
                foreach (var c in courseData)
                {
                    if (c.Seconds < extendInterval.Start)
                    {
                        newCourseData.Add(c);
                        ftpPercent = c.FtpPercent;
                        continue;
                    }

                    if (hasChanged)
                    {
                        newCourseData.Add(new CourseData
                            {Seconds = c.Seconds + extendInterval.Duration, FtpPercent = c.FtpPercent});
                        ftpPercent = c.FtpPercent;
                        continue;
                    }

                    hasChanged = true;
                    //check that we have a goer to hit
                    if (ftpPercent != c.FtpPercent)
                    {
                        // At a step, the point stays, a copy stays at the same second, and another
                        // copy goes Duration later, holding the new level flat. For example,
                        // 100(70%) with Duration 30 gives 100, 100 and 130.
                        newCourseData.Add(c);
                        newCourseData.Add(new CourseData {Seconds = c.Seconds, FtpPercent = c.FtpPercent});
                        newCourseData.Add(new CourseData
                            {Seconds = c.Seconds + extendInterval.Duration, FtpPercent = c.FtpPercent});
                        ftpPercent = c.FtpPercent;
                        continue;
                    }

                    // With no step change, the point moves forward, so the flat stretch before it
                    // grows by Duration.
                    newCourseData.Add(new CourseData
                        {Seconds = c.Seconds + extendInterval.Duration, FtpPercent = c.FtpPercent});
                    ftpPercent = c.FtpPercent;
                }
            }

            return newCourseData;
        }

        public static List<ICourseIntervalData> GenerateNewCourseIntervalData(this IExtendInterval extendInterval,
            List<ICourseIntervalData> courseIntervalData)
        {
            if (extendInterval.Applied) return courseIntervalData;

            var newCourseIntervalData = new List<ICourseIntervalData>();

            if (extendInterval.Undo)
                foreach (var c in courseIntervalData)
                {
                    var start = c.Start;
                    var end = c.End;
                    // An interval starting at or after Start moves whole. One that starts before
                    // Start and ends at or after it has only its End moved.
                    if (c.Start >= extendInterval.Start)
                    {
                        start -= extendInterval.Duration;
                        end -= extendInterval.Duration;
                    }
                    else if (c.End >= extendInterval.Start)
                    {
                        // E.g. undoing 60–150 with Start 100 and Duration 30 gives 60–120.
                        end -= extendInterval.Duration;
                    }
                    else
                    {
                        // Intervals that end before Start are reused as the same objects.
                        newCourseIntervalData.Add(c);
                        continue;
                    }

                    // Changed intervals are new objects holding only these properties, so callers
                    // holding the old objects see no change.
                    newCourseIntervalData.Add(new CourseIntervalData
                    {
                        Start = start,
                        End = end,
                        Name = c.Name,
                        IsFake = c.IsFake,
                        StartTargetPowerPercent = c.StartTargetPowerPercent,
                        TestInterval = c.TestInterval
                    });
                }
            else
                foreach (var c in courseIntervalData)
                {
                    var start = c.Start;
                    var end = c.End;
                    if (c.Start >= extendInterval.Start)
                    {
                        start += extendInterval.Duration;
                        end += extendInterval.Duration;
                    }
                    else if (c.End >= extendInterval.Start)
                    {
                        // E.g. 60–120 with Start 100 and Duration 30 becomes 60–150.
                        end += extendInterval.Duration;
                    }
                    else
                    {
                        newCourseIntervalData.Add(c);
                        continue;
                    }

                    newCourseIntervalData.Add(new CourseIntervalData
                    {
                        Start = start,
                        End = end,
                        Name = c.Name,
                        IsFake = c.IsFake,
                        StartTargetPowerPercent = c.StartTargetPowerPercent,
                        TestInterval = c.TestInterval
                    });
                }

            return newCourseIntervalData;
        }
    }
}
