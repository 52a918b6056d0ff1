/*
 * Disposable CompuTrainer connector that takes injected received messages as message objects,
 * while its sent output is observed as strings.
 */
using System;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Recording.Interfaces
{
    public interface ICompuTrainerConnectorPlayer : ICompuTrainerConnector, IDisposable
    {
        IObservable<string> MessageSent { get; }
        void DoReceivedMessage(CompuTrainerMessage message);
    }
}
