/*
 * Parses a trainer telemetry line into typed readings: power, cadence, heart rate, speed, Rrc,
 * calibration flag, status, load and gradient. The constructor throws if the line does not split
 * into twelve parts, and each field parse throws on malformed text.
 */
using System;
using System.Globalization;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class DataMessage : IOuputMessage
    {
        public static bool CanHandle(CompuTrainerMessage message)
        {
            return message.Data.Contains("|DATA|");
        }

        public DataMessage(CompuTrainerMessage message)
        {
            string[] dataValues = message.Data.Split('|');

            // Twelve parts means eleven '|' separators. The readings sit in parts 2 to 10, and
            // parts 0, 1 and 11 are never read.
            if (dataValues.Length != 12)
            {
                throw new Exception("CompuTrainer data message was not properly formatted. " + message.Data);
            }

            // Invariant culture means Rrc, Load and Gradient are read with '.' as the decimal
            // separator whatever the machine's locale. The int fields reject fractional text such
            // as "12.5".
            Power = int.Parse(dataValues[2], CultureInfo.InvariantCulture);
            Cadence = int.Parse(dataValues[3], CultureInfo.InvariantCulture);
            HeartRate = int.Parse(dataValues[4], CultureInfo.InvariantCulture);
            Speed = int.Parse(dataValues[5], CultureInfo.InvariantCulture);
            Rrc = double.Parse(dataValues[6], CultureInfo.InvariantCulture);
            // Any nonzero integer counts as calibrated.
            Calibrated = int.Parse(dataValues[7], CultureInfo.InvariantCulture) != 0;
            Status = int.Parse(dataValues[8], CultureInfo.InvariantCulture);
            Load = double.Parse(dataValues[9], CultureInfo.InvariantCulture);
            Gradient = double.Parse(dataValues[10], CultureInfo.InvariantCulture);
        }

        public int Power { get; private set; }

        public int Cadence { get; private set; }

        public int HeartRate { get; private set; }

        public int Speed { get; private set; }

        public double Rrc { get; private set; }

        public bool Calibrated { get; private set; }

        public int Status { get; private set; }

        public double Load { get; private set; }

        public double Gradient { get; }

        public override string ToString()
        {
            return $"CompuTrainer Date Message - Power: {Power}, Speed: {Speed}, Cadence: {Cadence}, HeartRate: {HeartRate}, Rrc {Rrc}, Calibrated: {Calibrated}, Status: {Status}, Load: {Load}, Gradient: {Gradient}";
        }
    }
}
