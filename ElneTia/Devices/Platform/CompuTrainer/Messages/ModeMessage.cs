/*
 * Parses a trainer line reporting its current mode into both an integer and a CompuTrainerMode
 * value, throwing on a wrong part count.
 */
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Platform.CompuTrainer.Devices;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class ModeMessage : IOuputMessage
    {
        readonly CompuTrainerMode _compuTrainerMode;

        public static bool CanHandle(CompuTrainerMessage message)
        {
            return message.Data.Contains("|MODE|");
        }

        public ModeMessage(CompuTrainerMessage message)
        {
            string[] parts = message.Data.Split('|');

            if (parts.Length != 4)
            {
                throw new System.Exception("Invalid CompuTrainer mode message. " + message.Data);
            }

            // Enum.TryParse accepts a numeric string even when it names no defined member, and
            // leaves the default on failure. int.Parse then throws if parts[2] is not an integer,
            // so a mode given by name fails here.
            System.Enum.TryParse(parts[2], out _compuTrainerMode);

            Mode = int.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
        }

        public int Mode { get; private set; }

        public CompuTrainerMode CompuTrainerMode => _compuTrainerMode;

        public override string ToString()
        {
            return $"CompuTrainer Mode Message - Mode: {Mode}, CompuTrainerMode: {CompuTrainerMode}";
        }
    }
}
