/*
 * Publish-subscribe bus: messages of any type are published and observed as objects.
 */
using System;

namespace ElneTia.Client.Interfaces
{
    public interface IMessageBus : IObservable<object>
    {
        void Publish<T>(T message);
    }
}
