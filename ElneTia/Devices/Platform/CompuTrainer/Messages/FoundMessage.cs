/*
 * Extracts the port name from a trainer line that reports a found device, failing if the text
 * after the marker has the wrong shape.
 */
using System;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class FoundMessage : IOuputMessage
    {
        public static bool CanHandle(CompuTrainerMessage message)
        {
            // No leading '|' is needed, so any text may directly precede the marker.
            return message.Data.Contains("FOUND|");
        }

        public FoundMessage(CompuTrainerMessage message)
        {
            // Parsing starts at the first "FOUND|" and drops any prefix; "log FOUND|COM3|" leaves
            // ["FOUND", "COM3", ""], so ComPort is "COM3".
            string[] parts = message.Data.Substring(message.Data.IndexOf("FOUND|", StringComparison.Ordinal)).Split('|');

            if (parts.Length != 3)
            {
                throw new Exception("Invalid CompuTrainer found message. " + message.Data);
            }

            ComPort = parts[1];
        }

        public string ComPort { get; private set; }

        public override string ToString()
        {
            return "ComPort: " + ComPort;
        }
    }
}
