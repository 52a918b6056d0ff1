/*
 * Plays back recorded CompuTrainer traffic in place of a real connector: replayed messages enter
 * through DoReceivedMessage and are re-emitted on ReceivedMessage, while SendMessage only echoes
 * its text on MessageSent. It reports itself open and available, and Locate answers from
 * port-found markers seen in replayed message data.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Devices.Recording.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Recording.CompuTrainer
{
    public class CompuTrainerConnectorPlayer : ICompuTrainerConnectorPlayer
    {
        private readonly ISubject<CompuTrainerMessage> _receivedMessage = new Subject<CompuTrainerMessage>();
        private readonly ISubject<string> _sentMessage = new Subject<string>();
        /// <summary>
        /// Seeded with true so each subscriber gets availability at once; nothing here publishes
        /// another value.
        /// </summary>
        private readonly ISubject<Boolean> _isAvailable = new BehaviorSubject<Boolean>(true);

        private bool _portFound = false;

        public bool IsOpen
        {
            get
            {
                return true;
            }
        }

        public void SendMessage(string buffer)
        {
            _sentMessage.OnNext(buffer);
        }

        public IObservable<bool> IsAvailable
        {
            get { return _isAvailable; }
        }

        private IFileLogger FileLogger { get; set; }

        public bool Locate()
        {
            return _portFound;
        }

        public void Connect()
        {
        }

        public IObservable<CompuTrainerMessage> ReceivedMessage
        { 
            get
            {
                return _receivedMessage;
            }
        }

        public IObservable<String> MessageSent
        { 
            get
            {
                return _sentMessage;
            }
        }

        public void DoReceivedMessage(CompuTrainerMessage message)
        {
            // Messages containing neither marker leave the flag as it was; if data held both, the
            // later check wins and the flag ends false.
            if (message.Data.Contains("PortFound"))
            {
                _portFound = true;
            }

            if (message.Data.Contains("PortNotFound"))
            {
                _portFound = false;
            }

            _receivedMessage.OnNext(message);
        }

        public void Dispose()
        {
        }

        public void Stop()
        {
        }
    }
}
