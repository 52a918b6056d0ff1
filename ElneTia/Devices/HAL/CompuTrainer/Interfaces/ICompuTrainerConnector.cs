/*
 * Disposable CompuTrainer link that sends string messages, streams received messages, reports
 * availability, and offers Locate, which returns a bool, along with Connect and Stop.
 */
using System;

namespace ElneTia.Devices.HAL.CompuTrainer.Interfaces
{
    public interface ICompuTrainerConnector : IDisposable
    {
        void SendMessage(string message);
        IObservable<CompuTrainerMessage> ReceivedMessage { get; }
        IObservable<bool> IsAvailable { get; }
        bool Locate();
        void Connect();
        void Stop();
    }
}
