/*
 * Builds a gap-free interval list for a course. The interval named "workout" comes first and spans
 * the ride, and each stretch not covered by the other intervals, up to the workout's end, is
 * filled with an interval marked fake. Every resulting interval then gets a start target percent
 * from the course samples: the matching sample when one sits exactly on its start tick, otherwise
 * a value interpolated between its neighbours. The IntervalData overload only maps its input to
 * CourseIntervalData and delegates.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Extensions;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Shared.Services.Services
{
    public class FakeIntervalService : IFakeIntervalService
    {
        /// <summary>
        /// The mapped StartTargetPowerPercent is replaced later by AddIntervalTargetPower for every
        /// interval in the result.
        /// </summary>
        public CourseIntervalData[] Generate(ICollection<IntervalData> intervalData, CourseData[] courseData)
        {
            var intervals = intervalData.Select(d => new CourseIntervalData
                {
                    Start = d.Start,
                    End = d.End,
                    Name = d.Name,
                    TestInterval = d.TestInterval,
                    StartTargetPowerPercent = d.StartTargetPower
                })
                .ToList();
            return Generate(intervals, courseData);
        }

        public CourseIntervalData[] Generate(ICollection<CourseIntervalData> courseIntervalData, CourseData[] courseData)
        {
            // Without an interval named workout, the result is empty no matter what other
            // intervals exist.
            var workoutInterval = courseIntervalData
                .FirstOrDefault(i => i.IsWorkoutInterval());
            if (workoutInterval == null)
            {
                return new CourseIntervalData[0];
            }
            // The workout interval always comes first. lastEnd starts at 0, so a gap before the
            // first real interval becomes a fake interval starting at tick 0.
            var intervals = new List<CourseIntervalData> { workoutInterval };
            var lastEnd = 0;
            // Order by Start then End, because each gap is measured from the previous interval's
            // End. For example, 0..60 and 120..300 with a workout ending at 600 yield fake
            // intervals 60..120 and 300..600.
            foreach (var interval in courseIntervalData
                .Where(i => !i.IsWorkoutInterval())
                .OrderBy(i => i.Start)
                .ThenBy(i => i.End))
            {
                AddFakeIntervalIfNeeded(interval.Start, lastEnd, intervals);
                intervals.Add(interval);
                lastEnd = interval.End;
            }
            AddFakeIntervalIfNeeded(workoutInterval.End, lastEnd, intervals);

            var results = intervals.ToArray();
            AddIntervalTargetPower(courseData, results);
            return results;
        }


        /// <summary>
        /// Adds a fake interval only for a strict gap; touching or overlapping boundaries add
        /// nothing.
        /// </summary>
        private void AddFakeIntervalIfNeeded(int intervalStart, int lastEnd, List<CourseIntervalData> list)
        {
            if (intervalStart > lastEnd)
            {
                list.Add(new CourseIntervalData { Start = lastEnd, End = intervalStart, Name = "Fake", IsFake = true });
            }
        }

        /// <summary>
        /// Sets the target on the intervals in place. An exact match on Seconds wins, and among
        /// duplicates the last one wins: samples at second 60 with 50 and 80 give 80. When nothing
        /// matches, the value is interpolated.
        /// </summary>
        private void AddIntervalTargetPower(CourseData[] courseData, CourseIntervalData[] courseIntervalData)
        {
            foreach (var interval in courseIntervalData)
            {
                var values = courseData.Where(x => x.Seconds == interval.Start).ToList();
                if (values.Count == 1)
                {
                    interval.StartTargetPowerPercent = values.First().FtpPercent;
                }
                else if (values.Count > 1)
                {
                    interval.StartTargetPowerPercent = values.Last().FtpPercent;
                }
                else
                {
                    interval.StartTargetPowerPercent = TargetPowerPercent(interval.Start, courseData);
                }
            }
        }

        /// <summary>
        /// Interpolates linearly between the last sample at or before ticks and the first at or
        /// after it, which relies on courseData being in ascending Seconds order. Before the first
        /// sample it returns 0, and after the last it holds the last value. For example, (60 s,
        /// 50%) and (120 s, 80%) at 90 give a slope of 0.5, an intercept of 20 and a result of 65.
        /// </summary>
        double TargetPowerPercent(int ticks, CourseData[] courseData)
        {
            var before = courseData.LastOrDefault(d => d.Seconds <= ticks);
            var after = courseData.FirstOrDefault(d => d.Seconds >= ticks);

            if (before == null)
            {
                return 0.0;
            }
            else if (after == null)
            {
                return before.FtpPercent;
            }
            else
            {
                if (after.Seconds == ticks)
                {
                    return after.FtpPercent;
                }
                if (before.Seconds == ticks)
                {
                    return before.FtpPercent;
                }
                else
                {
                    var slope = (double)(after.FtpPercent - before.FtpPercent) / (after.Seconds - before.Seconds);
                    var intercept = before.FtpPercent - (slope * before.Seconds);

                    return slope * ticks + intercept;
                }
            }
        }
        
    }
}
