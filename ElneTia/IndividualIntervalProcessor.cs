/*
 * Computes running statistics for one workout interval from tick-stamped samples and writes them
 * into the interval's data object after every sample. Each sample is wrapped in a WorkoutPoint and
 * given running sums built from the nearest earlier stored point. Those sums refresh the
 * interval's averages, normalized power, intensity and stress score, and then the point joins a
 * window of the last 31 ticks. Per-kind point counts are kept alongside, and a sample at or before
 * a stored tick takes back the counts of the points it supersedes. All work on the window runs
 * under a lock on the point dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Extensions;

namespace ElneTia
{
    public class IndividualIntervalProcessor
    {
        private readonly int _ftp;

        /// <summary>
        /// Counts points carrying a power value; it is the divisor for normalized power and the
        /// multiplier in the stress score.
        /// </summary>
        private int _powerPointCount;
        private int _totalPointCount;
        /// <summary>
        /// Counts points whose data reports HasValues; average power and average target power
        /// divide by it.
        /// </summary>
        private int EffectivePointCount;
        private int _effectiveCadenceCount;
        private int _effectiveHrPointCount;
        /// <summary>
        /// Points keyed by tick. AddPoint prunes this to the range from 30 ticks before the newest
        /// tick up to it, which is exactly what the 30-tick power sum needs.
        /// </summary>
        private readonly Dictionary<int, WorkoutPoint> _points = new Dictionary<int, WorkoutPoint>();

        public IndividualIntervalProcessor(
            IIntervalData data,
            int ftp)
        {
            Data = data;
            _ftp = ftp;
        }

        public IIntervalData Data { get; }

        /// <summary>
        /// The range is half-open: with Start 0 and End 60, tick 59 is processed and tick 60
        /// returns false.
        /// </summary>
        public bool ProcessNextIfInRange(IWorkoutData workoutData)
        {
            if (Data.Start <= workoutData.Ticks && workoutData.Ticks < Data.End)
            {
                ProcessNext(new WorkoutPoint(workoutData));
                return true;
            }

            return false;
        }

        internal void ProcessNext(WorkoutPoint point)
        {
            lock (_points)
            {
                // Stored points at or after the new tick are superseded by it (a resend or a
                // rewind), so they leave all the running counts.
                var pointsToRemove = _points.Values.Where(x => x.Data.Ticks >= point.Data.Ticks).ToList();
                // The new point always counts once and each superseded point is subtracted. For
                // example, if ticks 10 to 12 are stored and tick 10 arrives again, three are taken
                // off and one is added.
                _totalPointCount = _totalPointCount - pointsToRemove.Count + 1;
                _effectiveHrPointCount += (point.Data.HeartRate > 0 ? 1 : 0) - pointsToRemove.Count(x => x.Data.HeartRate > 0);
                EffectivePointCount += (point.Data.HasValues ? 1 : 0) - pointsToRemove.Count(x => x.Data.HasValues);
                _effectiveCadenceCount += (point.Data.Cadence > 0 ? 1 : 0) - pointsToRemove.Count(x => x.Data.Cadence > 0);
                _powerPointCount -= pointsToRemove.Count(x => x.Data.Power.HasValue);
                if (point.Data.Power != null)
                {
                    _powerPointCount++;
                }

                // Running sums must be on the point before DoIntervalCalculations reads them. The
                // point is stored last, which is when later superseded ticks are dropped.
                DoAccumulations(point);
                DoIntervalCalculations(point);

                AddPoint(point);
            }
        }

        /// <summary>
        /// Clears the window and every count, but the interval's Data is not touched here.
        /// </summary>
        internal void Reset()
        {
            _points.Clear();
            _totalPointCount = 0;
            _powerPointCount = 0;
            EffectivePointCount = 0;
            _effectiveCadenceCount = 0;
            _effectiveHrPointCount = 0;
        }

        private void DoAccumulations(WorkoutPoint point)
        {
            lock (_points)
            {
                // With no earlier stored point, the sample starts the series: each sum is its own
                // value, and its 30-tick power sum is its own power.
                if (!_points.Keys.Any(t => t < point.Data.Ticks))
                {
                    point.AccumulatedCadence = point.Data.Cadence ?? 0;
                    point.AccumulatedHeartRate = point.Data.HeartRate ?? 0;
                    point.AccumulatedPower = point.Data.Power ?? 0;
                    point.AccumulatedTargetPower = point.Data.TargetPower ?? 0;
                    point.AccumulatedPowerThirty = point.Data.Power ?? 0;
                    point.PowerThirtyRollingAverageToFourth = Math.Pow(point.AccumulatedPowerThirty, 4);
                    point.AccumulatedPowerThirtyRollingAverageToFourth = point.PowerThirtyRollingAverageToFourth;
                    return;
                }

                // Uses the immediately preceding tick and falls back to the latest earlier stored
                // tick when samples have gaps.
                var lastTick = point.Data.Ticks - 1;
                if (!_points.ContainsKey(lastTick))
                {
                    lastTick = _points.Keys.Where(t => t < point.Data.Ticks).Max();
                }

                var lastPoint = _points[lastTick];

                point.AccumulatedCadence = lastPoint.AccumulatedCadence + (point.Data.Cadence ?? 0);
                point.AccumulatedHeartRate = lastPoint.AccumulatedHeartRate + (point.Data.HeartRate ?? 0);
                point.AccumulatedPower = lastPoint.AccumulatedPower + (point.Data.Power ?? 0);
                point.AccumulatedTargetPower = lastPoint.AccumulatedTargetPower + (point.Data.TargetPower ?? 0);
                point.AccumulatedPowerThirty = CalculateAccumulatedPowerThirty(point, lastTick);
                // Counts stored ticks among the 29 before this one. For example, with power on a
                // new point at tick 100 and every tick from 71 to 99 stored, this gives 29, plus 1
                // for the point itself, making 30.
                var factorCount = _points.Keys
                    .Count(t => t < point.Data.Ticks && t >= point.Data.Ticks - 29 && point.Data.Power.HasValue);
                if (point.Data.Power != null)
                {
                    factorCount++;
                }

                // This is the fourth power of the 30-tick mean. For example, a window sum of 6000
                // over 30 points gives a mean of 200, and 200^4 = 1.6e9.
                point.PowerThirtyRollingAverageToFourth = factorCount > 0
                    ? Math.Pow((double) point.AccumulatedPowerThirty / factorCount, 4)
                    : 0;
                point.AccumulatedPowerThirtyRollingAverageToFourth =
                    lastPoint.AccumulatedPowerThirtyRollingAverageToFourth + point.PowerThirtyRollingAverageToFourth;
            }
        }

        /// <summary>
        /// Slides the previous point's 30-tick power sum forward: it adds the new power and
        /// subtracts the powers at ticks that leave the window.
        /// </summary>
        private int CalculateAccumulatedPowerThirty(WorkoutPoint point, int lastTick)
        {
            // With a gap over 30 ticks, no earlier tick lies in the window, so the sum is only the
            // point's own power.
            if (point.Data.Ticks - lastTick > 30)
            {
                return point.Data.Power ?? 0;
            }

            lock (_points)
            {
                var lastPoint = _points[lastTick];
                var extra = 0;
                // Ticks from lastTick-29 up to the new tick minus 30 leave the window. For
                // example, a last point at 95 and a new one at 100 subtracts ticks 66 to 70,
                // turning 66–95 into 71–100; missing ticks subtract nothing.
                for (var i = lastPoint.Data.Ticks - 29; i < point.Data.Ticks - 29; i++)
                {
                    extra += _points.ContainsKey(i) ? _points[i].Data.Power ?? 0 : 0;
                }

                return lastPoint.AccumulatedPowerThirty + (point.Data.Power ?? 0) - extra;
            }
        }

        private void DoIntervalCalculations(WorkoutPoint point)
        {
            // Summed per-tick power is divided by 1000 and rounded, so 200 for 600 ticks sums to
            // 120000 and gives 120.
            Data.Kilojoules = (int) Math.Round(point.AccumulatedPower / 1000.0);
            Data.AverageCadence = _effectiveCadenceCount > 0
                ? (int) Math.Round((double) point.AccumulatedCadence / _effectiveCadenceCount)
                : 0;
            Data.AverageHeartRate = _effectiveHrPointCount > 0
                ? (int) Math.Round((double) point.AccumulatedHeartRate / _effectiveHrPointCount)
                : 0;
            Data.AveragePower = EffectivePointCount > 0
                ? (int) Math.Round((double) point.AccumulatedPower / EffectivePointCount)
                : 0;
            Data.AverageTargetPower = EffectivePointCount > 0
                ? (int) Math.Round((double) point.AccumulatedTargetPower / EffectivePointCount)
                : 0;
            // Takes the fourth root of the mean of the per-tick fourth powers over power-bearing
            // points. The 0.01 floor yields 0 when nothing has accumulated.
            Data.NormalizedPower = EffectivePointCount > 0 && point.AccumulatedPowerThirtyRollingAverageToFourth > 0.01
                ? (int)Math.Round(Math.Pow(point.AccumulatedPowerThirtyRollingAverageToFourth / _powerPointCount, 0.25))
                : 0;

            Data.IntensityFactor = _ftp > 0
                ? (double) Data.NormalizedPower / _ftp
                : 0;
            // Power ticks times IF squared over 36; for example, 3600 power ticks at an IF of 1.0
            // give 100.
            Data.TrainingStressScore =
                (int) Math.Round(_powerPointCount * Data.IntensityFactor * Data.IntensityFactor / 36);

            // Distance adds a 3600th of each point's speed, so it grows across calls rather than
            // being recomputed from sums.
            Data.Distance += (point.Data.Speed ?? 0) / 3600;

            Data.EffectivePowerTicks = _powerPointCount;

            // Only the workout interval writes its running distance back into the sample.
            if (Data.IsWorkoutInterval())
            {
                point.Data.Distance = Data.Distance;
            }
        }

        /// <summary>
        /// Drops ticks more than 30 before the new one, which the next sliding sum no longer needs.
        /// It also drops later ticks the new point supersedes, then inserts or replaces the point
        /// at its own tick.
        /// </summary>
        private void AddPoint(WorkoutPoint point)
        {
            lock (_points)
            {
                _points.Keys.Where(t => t < point.Data.Ticks - 30 || t > point.Data.Ticks)
                    .ToList()
                    .ForEach(t => _points.Remove(t));

                if (_points.ContainsKey(point.Data.Ticks))
                {
                    _points[point.Data.Ticks] = point;
                }
                else
                {
                    _points.Add(point.Data.Ticks, point);
                }
            }
        }
    }

    /// <summary>
    /// Holds running sums from the interval's start for cadence, heart rate, power and target
    /// power. It also holds the 30-tick power sum and the summed fourth powers of the 30-tick mean.
    /// A null sample throws.
    /// </summary>
    internal class WorkoutPoint
    {
        internal WorkoutPoint(
            IWorkoutData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        internal int AccumulatedCadence { get; set; }
        internal int AccumulatedHeartRate { get; set; }
        internal int AccumulatedPower { get; set; }
        internal int AccumulatedPowerThirty { get; set; }
        internal double PowerThirtyRollingAverageToFourth { get; set; }
        internal double AccumulatedPowerThirtyRollingAverageToFourth { get; set; }
        internal int AccumulatedTargetPower { get; set; }
        internal IWorkoutData Data { get; }
    }
}
