/*
 * Parses a trainer line announcing a connection into its port name and three capability flags.
 */
using System.Globalization;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class ConnectedMessage : IOuputMessage
    {
        public static bool CanHandle(CompuTrainerMessage message)
        {
            return message.Data.Contains("|CONNECTED|");
        }

        public ConnectedMessage(CompuTrainerMessage message)
        {
            string[] parts = message.Data.Split('|');

            // Seven '|'-separated parts are required. parts[1] is the port, and parts[3] to
            // parts[5] are integers where any nonzero value means true; parts 0, 2 and 6 are
            // ignored. A non-numeric flag makes int.Parse throw.
            if (parts.Length != 7)
            {
                throw new System.Exception("Invalid CompuTrainer connected message. " + message.Data);
            }

            ComPort = parts[1];
            HasHeartRate = int.Parse(parts[3], CultureInfo.InvariantCulture) != 0;
            HasCadence = int.Parse(parts[4], CultureInfo.InvariantCulture) != 0;
            IsCalibrated = int.Parse(parts[5], CultureInfo.InvariantCulture) != 0;
        }

        public string ComPort { get; private set; }

        public bool HasHeartRate { get; private set; }

        public bool HasCadence { get; private set; }

        public bool IsCalibrated { get; private set; }
    }
}
