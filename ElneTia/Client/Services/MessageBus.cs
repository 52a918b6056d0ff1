/*
 * Broadcasts every published message, whatever its type, to all current subscribers.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Services
{

    [Preserve(AllMembers = true)]
    public class MessageBus : IMessageBus, IObservable<object>
    {
        /// <summary>
        /// A plain Subject replays nothing, so messages published with no subscribers are lost.
        /// </summary>
        private readonly Subject<object> _subject = new Subject<object>();

        public void Publish<T>(T message) => _subject.OnNext(message);

        public IDisposable Subscribe(IObserver<object> observer) =>
            _subject.Subscribe(observer);
    }
}
