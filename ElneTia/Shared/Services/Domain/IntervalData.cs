/*
 * Holds per-interval ride results: tick range, name and flags, energy, averages, power targets and
 * stress figures, plus distance, speed and elevation in the units noted beside them. Clone copies
 * an existing IIntervalData into a new instance. The two From overloads build an instance from
 * course interval data, and the second also turns the start target percent into watts against a
 * given FTP.
 */
using ElneTia.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
    public class IntervalData : IIntervalData
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Name { get; set; }
        public bool IsFake { get; set; }
        public bool TestInterval { get; set; }

        public double Kilojoules { get; set; }
        public int AverageCadence { get; set; }
        public int AverageHeartRate { get; set; }
        public int AveragePower { get; set; }
        public int AverageTargetPower { get; set; }
        public int NormalizedPower { get; set; }
        public double TrainingStressScore { get; set; }
        public double IntensityFactor { get; set; }
        public int StartTargetPower { get; set; }
        public int EndTargetPower { get; set; }

        public int ActiveDuration { get; set; } // seconds
        public double Distance { get; set; } // meters
        public double SpeedAvg { get; set; } // meters per second
        public double SpeedMax { get; set; } // meters per second
        public double ElevationGain { get; set; } // meters

        public int EffectivePowerTicks { get; set; }

        public bool IsCustom { get; set; }

        /// <summary>
        /// Copies the listed fields into a new instance; EffectivePowerTicks and IsCustom are not
        /// copied and stay at 0 and false.
        /// </summary>
        public static IntervalData Clone(IIntervalData data)
        {
            return new IntervalData
            {
                Start = data.Start,
                End = data.End,
                Name = data.Name,
                IsFake = data.IsFake,
                TestInterval = data.TestInterval,

                Kilojoules = data.Kilojoules,
                AverageCadence = data.AverageCadence,
                AverageHeartRate = data.AverageHeartRate,
                AveragePower = data.AveragePower,
                AverageTargetPower = data.AverageTargetPower,
                NormalizedPower = data.NormalizedPower,
                TrainingStressScore = data.TrainingStressScore,
                IntensityFactor = data.IntensityFactor,
                StartTargetPower = data.StartTargetPower,
                EndTargetPower = data.EndTargetPower,

                ActiveDuration = data.ActiveDuration,
                Distance = data.Distance,
                SpeedAvg = data.SpeedAvg,
                SpeedMax = data.SpeedMax,
                ElevationGain = data.ElevationGain
            };
        }

        /// <summary>
        /// Throws on null and copies only the range, name and two flags, so every statistic and
        /// target stays at zero; StartTargetPowerPercent is not carried over here.
        /// </summary>
        public static IntervalData From(ICourseIntervalData data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            return new IntervalData
            {
                Start = data.Start,
                End = data.End,
                Name = data.Name,
                IsFake = data.IsFake,
                TestInterval = data.TestInterval
            };
        }
        /// <summary>
        /// Builds the base copy through the other From, then converts the percent target to watts,
        /// truncating toward zero: 75 percent with ftp 250 gives 187.5, stored as 187.
        /// </summary>
        public static IntervalData From(ICourseIntervalData data, int ftp)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            var interval = From(data);
            interval.StartTargetPower = (int)((data.StartTargetPowerPercent / 100.0 ) * ftp);
            return interval;
        }
    }
}
