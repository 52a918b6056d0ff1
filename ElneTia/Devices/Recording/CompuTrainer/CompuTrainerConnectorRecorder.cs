/*
 * Wraps a real CompuTrainer connector so that its incoming messages are recorded. Each received
 * message is republished on the wrapper's own ReceivedMessage and then recorded as a command.
 * Locate, Connect, SendMessage and Dispose are forwarded to the wrapped connector, and sent
 * messages are not recorded.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Devices.Recording.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Recording.CompuTrainer
{
    public class CompuTrainerConnectorRecorder : ICompuTrainerConnector
    {
        private readonly ICompuTrainerConnector _compuTrainerConnector;
        private readonly IRecorder _recorder;

        private readonly ISubject<CompuTrainerMessage> _receivedMessage =
            new Subject<CompuTrainerMessage>();

        public CompuTrainerConnectorRecorder(ICompuTrainerConnector compuTrainerConnector, IRecorder recorder)
        {
            _compuTrainerConnector = compuTrainerConnector;
            _recorder = recorder;

            // Subscribing here means recording begins as soon as the wrapper exists, even before
            // Locate or Connect.
            _compuTrainerConnector.ReceivedMessage.Subscribe(DoReceivedMessage);
        }

        public IObservable<bool> IsAvailable => _compuTrainerConnector.IsAvailable;

        private IFileLogger FileLogger { get; set; }

        public bool Locate()
        {
            return _compuTrainerConnector.Locate();
        }

        public void Connect()
        {
            _compuTrainerConnector.Connect();
        }

        public IObservable<CompuTrainerMessage> ReceivedMessage => _receivedMessage;

        public void SendMessage(string message)
        {
            _compuTrainerConnector.SendMessage(message);
        }

        private void DoReceivedMessage(CompuTrainerMessage message)
        {
            // Listeners see the message before it is recorded.
            _receivedMessage.OnNext(message);

            _recorder.Record(new RecordedCommands.ReceivedMessageCommand {Message = message});
        }

        public void Dispose()
        {
            _compuTrainerConnector.Dispose();
        }

        /// <summary>
        /// Unlike Dispose, this is not forwarded, so the wrapped connector keeps running.
        /// </summary>
        public void Stop()
        {
        }
    }
}
