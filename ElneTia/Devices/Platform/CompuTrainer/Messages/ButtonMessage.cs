/*
 * Parses a trainer text line reporting a button press into the raw button name and a
 * CompuTrainerButton value. CanHandle only tests for the "|BUTTON|" marker, and the constructor
 * throws if the line does not split into exactly four parts.
 */
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class ButtonMessage : IOuputMessage
    {
        public static bool CanHandle(CompuTrainerMessage message)
        {
            return message.Data.Contains("|BUTTON|");
        }

        public ButtonMessage(CompuTrainerMessage message)
        {
            string[] parts = message.Data.Split('|');

            // Exactly three '|' separators are required; for "x|BUTTON|F2|y" the button name is
            // parts[2] = "F2".
            if (parts.Length != 4)
            {
                throw new System.Exception("Invalid CompuTrainer button message. " + message.Data);
            }

            Button = parts[2];

            // A name outside the six matched here leaves CompuTrainerButton at its enum default,
            // while Button still keeps the raw text.
            switch (Button)
            {
                case "F1":
                    CompuTrainerButton = CompuTrainerButton.F1;
                    break;
                case "F2":
                    CompuTrainerButton = CompuTrainerButton.F2;
                    break;
                case "F3":
                    CompuTrainerButton = CompuTrainerButton.F3;
                    break;
                case "RESET":
                    CompuTrainerButton = CompuTrainerButton.Reset;
                    break;
                case "PLUS":
                    CompuTrainerButton = CompuTrainerButton.Plus;
                    break;
                case "MINUS":
                    CompuTrainerButton = CompuTrainerButton.Minus;
                    break;
            }
        }

        public string Button { get; }

        public CompuTrainerButton CompuTrainerButton { get; }

        public override string ToString()
        {
            return $"CompuTrainer Button Message - Button: {Button}, CompuTrainerButton: {CompuTrainerButton}";
        }
    }
}
