/*
 * Wraps a real Bluegiga connector so that bytes from the dongle are recorded. Each dongle
 * connection it publishes is swapped for a wrapper that records every received message. The
 * wrapper then passes traffic through unchanged. Availability is taken from whether a connection
 * is present.
 */
using System;
using System.Reactive.Linq;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;

namespace ElneTia.Devices.Recording.Bluegiga
{
    public class BluegigaHardwareConnectorRecorder : IBluegigaHardwareConnector
    {
        private readonly IBluegigaHardwareConnector _bluegigaHardwareConnector;

        public BluegigaHardwareConnectorRecorder(IBluegigaHardwareConnector bluegigaHardwareConnector,
            Interfaces.IRecorder recorder)
        {
            _bluegigaHardwareConnector = bluegigaHardwareConnector;

            // A null connection stays null. Replay(1).RefCount() makes all subscribers share one
            // wrapper per upstream connection and gives late subscribers the latest one. Without
            // it, each subscriber would create its own wrapper, and each message would be recorded
            // once per subscriber.
            AvailableDongleConnection = bluegigaHardwareConnector.AvailableDongleConnection.Select(
                (dongleConnection) =>
                {
                    if (dongleConnection != null)
                    {
                        return new BluegigaDongleConnectionRecorder(
                            dongleConnection,
                            recorder
                        );
                    }

                    return null;
                }
            ).Replay(1).RefCount();

            // Derived from the shared connection stream: true while a dongle connection exists,
            // false once it becomes null.
            IsAvailable = AvailableDongleConnection.Select(connection => connection != null);
        }

        public void Initialize()
        {
            _bluegigaHardwareConnector.Initialize();
        }

        public System.IObservable<bool> IsAvailable { get; }

        public System.IObservable<IBluegigaDongleConnection> AvailableDongleConnection { get; }

        private class BluegigaDongleConnectionRecorder : IBluegigaDongleConnection
        {
            private readonly IBluegigaDongleConnection _connection;

            public BluegigaDongleConnectionRecorder(IBluegigaDongleConnection connection, Interfaces.IRecorder recorder)
            {
                _connection = connection;

                // Needs _connection to be assigned first, since ReceivedMessage reads it. Only
                // received bytes are recorded; SendMessage and Close are forwarded but not
                // recorded.
                ReceivedMessage.Subscribe(message =>
                {
                    recorder.Record(new RecordedCommands.ReceivedMessageCommand {Message = message});
                });
            }

            public System.IObservable<byte[]> ReceivedMessage => _connection.ReceivedMessage;

            public void SendMessage(byte[] buffer)
            {
                _connection.SendMessage(buffer);
            }

            public void Close()
            {
                _connection.Close();
            }
        }
    }
}
