/*
 * Implements the CompuTrainer connector with no hardware behind it, so callers can run without a
 * trainer attached.
 */
#region

using System;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Interfaces;

#endregion

namespace ElneTia.Devices.HAL.CompuTrainer
{
    public class DummyCompuTrainerConnector : ICompuTrainerConnector
    {
        #region ICompuTrainerConnector implementation

        /// <summary>
        /// Nothing ever calls OnNext on this subject, so subscribers receive no messages.
        /// </summary>
        public IObservable<CompuTrainerMessage> ReceivedMessage { get; } = new Subject<CompuTrainerMessage>();

        /// <summary>
        /// The BehaviorSubject replays false to each new subscriber, so availability reads as
        /// absent at once.
        /// </summary>
        public IObservable<bool> IsAvailable { get; } = new BehaviorSubject<bool>(false);

        public IFileLogger FileLogger { get; set; }

        public void SendMessage(string message)
        {
        }

        public void Stop()
        {
        }

        #endregion

        #region IComponentController implementation

        /// <summary>
        /// Always false, reporting that no trainer was found; Connect, SendMessage, Stop and
        /// Dispose likewise do nothing.
        /// </summary>
        public bool Locate()
        {
            return false;
        }

        public void Connect()
        {
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion
    }
}
