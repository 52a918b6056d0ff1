/*
 * Provides sample workout record values: the constructor assigns fixed numbers and text to most
 * properties and stamps each instance with the local clock time at construction.
 */
using System;

namespace ElneTia.Client.Desktop.Data {
    public class MockWorkoutRecord {
        public MockWorkoutRecord() {
            WorkoutName =  "ABC 1234 !?.**&%D#";
            // The type name is written in full because inside this class the simple name DateTime
            // refers to the property, not the System type.
            DateTime = System.DateTime.Now;
            Duration = TimeSpan.FromHours(1);
            Ftp = 200;
            If = 0.97;
            Kj = 657;
            NormalizedPower = 215;
            Tss = 123;
            WattPerKg = 4.13;
            PowerSource = "KICKR";
        }

        public DateTime DateTime { get; set; }
        public TimeSpan Duration { get; set; }
        /// <summary>
        /// The constructor never sets this, so it stays false unless a caller assigns it.
        /// </summary>
        public bool HasInstructions { get; set; }
        public int Ftp { get; set; }
        public double If { get; set; }
        public int Kj { get; set; }
        public string WorkoutName { get; set; }
        public int NormalizedPower { get; set; }
        public int Tss { get; set; }
        public double WattPerKg { get; set; }
        public string PowerSource { get; set; }
    }
}
