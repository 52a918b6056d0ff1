/*
 * Holds one sample of workout telemetry at a tick: measured cadence, heart rate, power, speed and
 * altitude, plus distance, intensity and target values. The copy constructor fills a new instance
 * from any IWorkoutData, and two flag properties report whether readings are present.
 */
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using System.Diagnostics;

namespace ElneTia.Shared.Services.Domain
{
    [Preserve(AllMembers = true)]
    [DebuggerDisplay("{ToString()}")]
    public class WorkoutData : IWorkoutData
    {
        public WorkoutData()
        {

        }

        /// <summary>
        /// Copies field by field from the given sample; passing null throws NullReferenceException,
        /// since workoutData is dereferenced straight away.
        /// </summary>
        public WorkoutData(IWorkoutData workoutData)
        {
            this.Ticks = workoutData.Ticks;
            this.Cadence = workoutData.Cadence;
            this.Distance = workoutData.Distance;
            this.HeartRate = workoutData.HeartRate;
            this.Intensity = workoutData.Intensity;
            this.Power = workoutData.Power;
            this.Speed = workoutData.Speed;
            this.TargetHeartRate = workoutData.TargetHeartRate;
            this.TargetPower = workoutData.TargetPower;
            this.StartTargetPower = workoutData.StartTargetPower;
        }

        /// <summary>
        /// Distance, Intensity and TargetHeartRate are not nullable, so they never count here.
        /// Example: a sample with only TargetPower = 200 gives true here but false for
        /// HasInputValues.
        /// </summary>
        public bool HasValues
        {
            get
            {
                return Cadence.HasValue || HeartRate.HasValue || Power.HasValue || Speed.HasValue || TargetPower.HasValue || StartTargetPower.HasValue;
            }
        }

        /// <summary>
        /// Counts only the four measured inputs and ignores the target values.
        /// </summary>
        public bool HasInputValues
        {
            get
            {
                return Cadence.HasValue || HeartRate.HasValue || Power.HasValue || Speed.HasValue;
            }
        }

        public int Ticks { get; set; }
        public int? Cadence { get; set; }
        public double Distance { get; set; }
        public int? HeartRate { get; set; }
        public int Intensity { get; set; }
        public int? Power { get; set; }
        public double? Speed { get; set; }
        public double? Altitude { get; set; }
        public int TargetHeartRate { get; set; }
        public int? TargetPower { get; set; }
        public int? StartTargetPower { get; set; }

        public override string ToString()
        {
            // Null readings print as empty text, so Ticks 30 with only Power 150 gives "30s: 150w
            // rpm bpm kmh".
            return $"{Ticks}s: {Power}w {Cadence}rpm {HeartRate}bpm {Speed}kmh";
        }
    }
}
