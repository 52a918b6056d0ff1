/*
 * Holds one interval's summary values (name, time, duration, energy, power, heart rate, cadence,
 * per-kilogram output) as plain settable properties. The constructor fills every property with
 * fixed sample numbers, so a new instance can be shown without any real data.
 */
using System;

namespace ElneTia.Client.Desktop.Data
{
    public class MockIntervalRecord
    {
        /// <summary>
        /// Every value is constant except DateTime, which is read from the clock at construction,
        /// so two instances created apart differ only there.
        /// </summary>
        public MockIntervalRecord()
        {
            IntervalName = "Interval Name";
            DateTime = DateTime.Now;
            Duration = TimeSpan.FromHours(1);
            Kj = 657;
            Power = 223;
            NormalizedPower = 215;
            Tss = 123;
            WattPerKg = 4.13;
            Cadence = 93;
            HeartRate = 145;
            TargetPower = 225;
        }
        public string IntervalName { get; set; }
        public DateTime DateTime { get; set; }
        public TimeSpan Duration { get; set; }
        public int Kj { get; set; }
        public int Cadence { get; set; }
        public int HeartRate { get; set; }
        public int NormalizedPower { get; set; }
        public int Power { get; set; }
        public int TargetPower { get; set; }
        public int Tss { get; set; }
        public double WattPerKg { get; set; }
        
    }
}
