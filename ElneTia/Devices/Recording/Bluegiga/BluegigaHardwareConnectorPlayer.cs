/*
 * Stands in for a Bluegiga dongle while a recording is played back. A single inner connection
 * object carries all traffic. DoReceivedMessage feeds recorded bytes into that connection's
 * ReceivedMessage. Bytes the code under test sends through the connection appear on MessageSent.
 */
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;

namespace ElneTia.Devices.Recording.Bluegiga
{
    public class BluegigaHardwareConnectorPlayer
        : ElneTia.Devices.Recording.Interfaces.IBluegigaHardwareConnectorPlayer,
            IBluegigaHardwareConnector
    {
        public void Initialize()
        {
        }

        /// <summary>
        /// A new BehaviorSubject is made on each read, so each subscriber gets true right away and
        /// nothing more.
        /// </summary>
        public System.IObservable<bool> IsAvailable => new BehaviorSubject<bool>(true);

        /// <summary>
        /// Likewise, each subscriber gets the single player connection at once, never null.
        /// </summary>
        public System.IObservable<IBluegigaDongleConnection> AvailableDongleConnection =>
            new BehaviorSubject<IBluegigaDongleConnection>(_connection);

        public void DoReceivedMessage(byte[] message)
        {
            _connection.DoReceivedMessage(message);
        }

        public System.IObservable<byte[]> MessageSent => _connection.MessageSent;

        /// <summary>
        /// Field initializers run before any member is used, so the properties above always see
        /// this instance.
        /// </summary>
        private BluegigaHardwareConnectorPlayerConnection _connection =
            new BluegigaHardwareConnectorPlayerConnection();

        private class BluegigaHardwareConnectorPlayerConnection : IBluegigaDongleConnection
        {
            public System.IObservable<byte[]> MessageSent => _messageSentToSocket;

            public System.IObservable<byte[]> ReceivedMessage => _messageReceivedFromSocket;

            private readonly ISubject<byte[]> _messageSentToSocket =
                new Subject<byte[]>();

            private readonly ISubject<byte[]> _messageReceivedFromSocket =
                new Subject<byte[]>();

            public void SendMessage(byte[] buffer)
            {
                _messageSentToSocket.OnNext(buffer);
            }

            /// <summary>
            /// There is no socket to close during playback.
            /// </summary>
            public void Close()
            {
            }

            public void DoReceivedMessage(byte[] message)
            {
                _messageReceivedFromSocket.OnNext(message);
            }
        }
    }
}
