/*
 * Runs a loopback WebSocket server and wraps each accepted socket in a session. It tracks open
 * sessions and raises AllSessionsGone once none remain for ten seconds. Start must be called to
 * begin listening, accepting and device discovery. Each new session becomes the logger's target,
 * receives recording notifications until it becomes a device session, and is removed when its
 * socket is found disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Studio;
using ElneTia.Embedded.WebSocketDevice.Messages;
using ElneTia.Embedded.WebSocketDevice.Serialization;
using vtortola.WebSockets;
using vtortola.WebSockets.Rfc6455;
using IPEndPoint = System.Net.IPEndPoint;

namespace ElneTia.Embedded.WebSocketDevice
{
    public class WebsocketDeviceService : IWebsocketDeviceService
    {
        private readonly WebSocketSessionFactory _sessionFactory;
        private readonly IDeviceService _deviceService;
        private readonly IRecordingNotifier _notifier;
        private readonly WebSocketLogger _logger;
        private readonly List<WebSocketSession> _sessions = new List<WebSocketSession>(2);
        private readonly SerializationSettings _serializationSettings;
        private readonly BehaviorSubject<int> _sessionCount = new BehaviorSubject<int>(0);
        /// <summary>
        /// Port 0 lets the operating system pick a free port; the port actually bound is logged
        /// when Start runs.
        /// </summary>
        public const int WebSocketListenPort = 0;
        private readonly WebSocketListener _server;

        public event EventHandler AllSessionsGone;

        public WebsocketDeviceService(
            WebSocketSessionFactory sessionFactory,
            IDeviceService deviceService,
            SerializationSettings serializationSettings,
            IRecordingNotifier notifier,
            WebSocketLogger logger)
        {
            _sessionFactory = sessionFactory;
            _deviceService = deviceService;
            _notifier = notifier;
            _serializationSettings = serializationSettings;
            _logger = logger;

            var endpoint = new IPEndPoint(IPAddress.Loopback, WebSocketListenPort);
            var options = new WebSocketListenerOptions();
            options.Standards.Add(new WebSocketFactoryRfc6455());
            _server = new WebSocketListener(endpoint, options);

            // Skip(1) ignores the initial 0, and Throttle only passes a count that stays unchanged
            // for 10 s. For example, 1→0→1 within five seconds emits only 1, so no AllSessionsGone
            // is raised. Log runs for every raw change, including repeats.
            var _ = _sessionCount
                .Skip(1)
                .Select(x =>
                {
                    Log("Session count changed " + x);
                    return x;
                })
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromSeconds(10))
                .Subscribe(c =>
                    {
                        if (c == 0)
                        {
                            Log("No sessions connected.");
                            AllSessionsGone?.Invoke(this, EventArgs.Empty);
                        }
                    }
                );
        }

        public async Task Start(CancellationToken token)
        {
            await _server.StartAsync();
            Log($"Server started at {_server.LocalEndpoints.First()}");

            // FromAsync accepts one socket per subscription, and DoWhile repeats until the token
            // is cancelled. A failed accept is logged and yields nothing, so the loop keeps going.
            // Cancellation is checked only after an accept finishes.
            Observable
                .FromAsync(_server.AcceptWebSocketAsync)
                .Catch<WebSocket, Exception>(ex =>
                {
                    Log("Accept failed: " + ex.Message);
                    return Observable.Empty<WebSocket>();
                })
                .DoWhile(() => !token.IsCancellationRequested)
                .Subscribe(CreateSession);

            _deviceService.DiscoverDevices();
        }

        private void CreateSession(WebSocket socket)
        {
            var session = _sessionFactory.CreateSession(socket);
            // Every new session replaces the logger's target, so log lines go to the most recently
            // connected session.
            _logger.SetSession(session);

            Log("Session connected.");

            void SendIfNecessary(object _, EventArgs<RecordingNotification> e)
            {
                // Device sessions are skipped here; they get device traffic through the broadcasts
                // subscribed in ActivateDeviceSession.
                if (!session.IsDeviceSession)
                {
                    session.SendMessage(new DeviceRecordingMessage
                    {
                        NetworkType = e.Item.Type,
                        Item = e.Item.Item
                    });
                }
            }

            // Adding the handler, updating the list and publishing the count share one lock with
            // removal, so the count always matches the list.
            lock (_sessions)
            {
                _notifier.Notified += SendIfNecessary;
                _sessions.Add(session);
                _sessionCount.OnNext(_sessions.Count);
            }

            // allows us to detect when the session quits
            Observable
                .Interval(TimeSpan.FromSeconds(1))
                .Where(_ => session.IsConnected == false)
                .FirstAsync()
                .Subscribe(_ =>
                {
                    // Polling once a second finds a disconnect up to a second late. FirstAsync
                    // ends the interval after the first hit, so this cleanup runs only once per
                    // session.
                    Log("Session disconnected.");
                    lock (_sessions)
                    {
                        _notifier.Notified -= SendIfNecessary;
                        _sessions.Remove(session);
                        _sessionCount.OnNext(_sessions.Count);
                    }
                });
        }

        private void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
