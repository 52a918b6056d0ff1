/*
 * Mutable holder for a calibration outcome: when it was updated, its status, an offset and a time.
 * ToString puts all four into one line of text.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    using System;

    internal class PowerBeamCalibrationResult : IPowerBeamCalibrationResult
    {
        public DateTime Updated { get; set; }
        public CalibrationStatus Status { get; set; }

        public int Offset { get; set; }

        public float Time { get; set; }

        public override string ToString()
        {
            return $"Updated: {Updated}, Status: {Status}, Offset: {Offset}, Time: {Time}";
        }
    }
}
