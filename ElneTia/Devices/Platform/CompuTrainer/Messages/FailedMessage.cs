/*
 * Recognises a trainer failure line. It carries no data and only checks that the line splits into
 * exactly four '|'-separated parts, throwing otherwise.
 */
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class FailedMessage : IOuputMessage
    {
        public static bool CanHandle(CompuTrainerMessage message)
        {
            return message.Data.Contains("|FAILED|");
        }

        public FailedMessage(CompuTrainerMessage message)
        {
            string[] parts = message.Data.Split('|');

            if (parts.Length != 4)
            {
                throw new System.Exception("Invalid CompuTrainer failed message. " + message.Data);
            }
        }
    }
}
