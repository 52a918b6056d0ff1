/*
 * Turns a raw CompuTrainer message into the first typed output message whose CanHandle check
 * accepts it, trying six types in a fixed order. An exception from any check or constructor is
 * logged, and the method then returns null.
 */
using System;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using ElneTia.Devices.Platform.CompuTrainer.Messages;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer
{
    public class MessageHandler
    {
        readonly FileLogWriter _logWriter;

        public MessageHandler(IFileLogger fileLogger)
        {
            // GetType() gives the runtime type, so a subclass logs under its own name.
            _logWriter = new FileLogWriter(fileLogger, GetType().Name);
        }

        public IOuputMessage GenerateMessage(CompuTrainerMessage message)
        {
            try
            {
                // Order matters: if several CanHandle checks would accept a message, the earliest
                // one here wins.
                if (ButtonMessage.CanHandle(message))
                    return new ButtonMessage(message);

                if (ConnectedMessage.CanHandle(message))
                    return new ConnectedMessage(message);

                if (DataMessage.CanHandle(message))
                    return new DataMessage(message);

                if (FailedMessage.CanHandle(message))
                    return new FailedMessage(message);

                if (FoundMessage.CanHandle(message))
                    return new FoundMessage(message);

                if (ModeMessage.CanHandle(message))
                    return new ModeMessage(message);
            }
            catch (Exception e)
            {
                _logWriter.WriteLine(e.ToString(), null);
            }

            // Callers must expect null for unmatched messages and for ones whose check or
            // construction threw.
            return null;
        }
    }
}
