/*
 * Feeds tick-stamped samples to one IndividualIntervalProcessor per interval and reports, through
 * two observable streams, which intervals were updated and which completed. Every sample is kept,
 * so that a sample older than the last one can roll affected intervals back and replay history
 * before the new sample is applied. Completion is judged against the intervals that were active on
 * the previous call, and Complete flushes whatever remains. Process runs a whole array through a
 * new processor and returns the workout interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Extensions;

namespace ElneTia
{
    public class IntervalProcessor : IIntervalProcessor
    {
        private readonly IndividualIntervalProcessor[] _intervals;
        /// <summary>
        /// Intervals not yet reported complete; each call to the private Complete removes the ones
        /// it reports.
        /// </summary>
        private readonly List<IIntervalData> _incompleteIntervals;
        /// <summary>
        /// Every processed sample, in arrival order, kept for replay after a rewind.
        /// </summary>
        private readonly List<IWorkoutData> _workoutData = new List<IWorkoutData>();

        private IWorkoutData _lastWorkoutData;
        /// <summary>
        /// Intervals that covered the previous sample's tick; each is reported complete once a
        /// later tick reaches or passes its End.
        /// </summary>
        private IList<IIntervalData> _lastActiveIntervals = new List<IIntervalData>();

        private readonly ISubject<IIntervalData[]> _intervalDataUpdated = new Subject<IIntervalData[]>();
        private readonly ISubject<IIntervalData[]> _intervalDataCompleted = new Subject<IIntervalData[]>();

        public IntervalProcessor(IIntervalData[] intervals, int ftp)
        {
            if (intervals == null)
            {
                throw new ArgumentNullException(nameof(intervals));
            }

            _intervals = intervals.Select(x => new IndividualIntervalProcessor(x, ftp)).ToArray();
            _incompleteIntervals = intervals.ToList();
        }

        public IIntervalData[] Intervals => _intervals.Select(x => x.Data).ToArray();

        public IObservable<IIntervalData[]> IntervalDataUpdated => _intervalDataUpdated;

        public IObservable<IIntervalData[]> IntervalDataCompleted => _intervalDataCompleted;

        public IIntervalData WorkoutInterval => Intervals.FirstOrDefault(x => x.IsWorkoutInterval());

        public IIntervalData[] ProcessNext(IWorkoutData data)
        {
            // A lower tick than the previous one means time moved back, so state is rebuilt before
            // the sample is applied.
            if (_lastWorkoutData != null && _lastWorkoutData.Ticks > data.Ticks)
            {
                MoveTimeBack(data);
            }

            // The range is Start inclusive and End exclusive, matching ProcessNextIfInRange.
            var activeIntervals = _intervals.Where(x => x.Data.Start <= data.Ticks && x.Data.End > data.Ticks).ToList();
            foreach (var interval in activeIntervals)
            {
                interval.ProcessNext(new WorkoutPoint(data));
            }

            // Subscribers get the active intervals after every sample, even when none are active.
            _intervalDataUpdated.OnNext(activeIntervals.Select(x => x.Data).ToArray());
            // For example, an interval with End 60 that was active at tick 59 is completed by the
            // sample at tick 60 or later.
            var completeIntervals = activeIntervals.Select(x => x.Data)
                .Where(x => x.End == data.Ticks)
                .Union(_lastActiveIntervals.Where(x => x.End <= data.Ticks))
                .ToArray();

            if (completeIntervals.Any())
            {
                Complete(completeIntervals, false);
            }

            _lastActiveIntervals = activeIntervals.Select(x => x.Data).Where(x => x.End != data.Ticks).ToList();
            _workoutData.Add(data);
            _lastWorkoutData = data;
            return completeIntervals;
        }

        public static IIntervalData Process(
            IIntervalData[] intervals,
            IWorkoutData[] data,
            int ftp)
        {
            if (intervals == null)
            {
                throw new ArgumentNullException(nameof(intervals));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var processor = new IntervalProcessor(intervals, ftp);
            foreach (var datum in data)
            {
                processor.ProcessNext(datum);
            }

            // The final Complete also reports intervals no sample ever reached.
            processor.Complete();
            return processor.WorkoutInterval;
        }

        /// <summary>
        /// Drops stored samples at or after the new tick and resets intervals ending at or after
        /// it. It then replays the remaining samples into intervals containing that tick, each from
        /// its own Start. Intervals lying wholly after the tick stay reset until new samples reach
        /// them.
        /// </summary>
        private void MoveTimeBack(IWorkoutData data)
        {
            _workoutData.RemoveAll(x => x.Ticks >= data.Ticks);

            _intervals.Where(x => x.Data.End >= data.Ticks).ToList().ForEach(x => x.Reset());

            var activeIntervals = _intervals.Where(x => x.Data.Start <= data.Ticks && x.Data.End >= data.Ticks).ToList();
            foreach (var workoutData in _workoutData)
            {
                foreach (var interval in activeIntervals.Where(x => x.Data.Start <= workoutData.Ticks))
                {
                    interval.ProcessNext(new WorkoutPoint(workoutData));
                }
            }
        }

        /// <summary>
        /// Reports the intervals active at the last sample together with every one still
        /// incomplete.
        /// </summary>
        public IIntervalData[] Complete()
        {
            return Complete(_lastActiveIntervals.ToArray(), true);
        }

        private IIntervalData[] Complete(IIntervalData[] intervals, bool completing = false)
        {
            // Intervals shorter than 30 ticks are reported with zero normalized power, stress
            // score and intensity factor.
            foreach (var interval in intervals.Where(x => x.End - x.Start < 30))
            {
                interval.NormalizedPower = default;
                interval.TrainingStressScore = default;
                interval.IntensityFactor = default;
            }

            if (completing)
            {
                intervals = intervals.Union(_incompleteIntervals).ToArray();
            }

            _incompleteIntervals.RemoveRange(intervals);
            _intervalDataCompleted.OnNext(intervals);
            return intervals;
        }
    }
}
