/*
 * Wraps one accepted WebSocket connection. It reads incoming text, turns JSON carrying a
 * commandType into ISocketCommand objects, runs them against this session, and writes outgoing
 * DeviceMessage objects back as JSON. Every write, whether it comes from SendMessage or from the
 * test handler's events, runs on one EventLoopScheduler thread, so writes never overlap and keep
 * their order. Trainer-mode commands are not run at once: only the newest is kept, and a
 * background loop runs it at most once per throttle interval. The LifetimeManager holds the
 * subscriptions and the loop's cancellation, and it purges them when the read stream ends or
 * fails, or when a write finds the socket closed.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElneTia.Client.Interfaces;
using ElneTia.Embedded.WebSocketDevice.Commands;
using ElneTia.Embedded.WebSocketDevice.Commands.DeviceService;
using ElneTia.Embedded.WebSocketDevice.Messages;
using ElneTia.Embedded.WebSocketDevice.Serialization;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using vtortola.WebSockets;

namespace ElneTia.Embedded.WebSocketDevice
{
    public class WebSocketSession
    {
        public bool IsConnected => _webSocket.IsConnected;
        public bool IsDeviceSession { get; private set; }
        private readonly DeviceLayerBroadcasts _deviceLayerBroadcasts;
        private readonly IReportingService _reporting;
        private readonly SerializationSettings _serializationSettings;
        private readonly WebSocket _webSocket;
        private readonly LifetimeManager _lifetimeManager;
        /// <summary>
        /// Outgoing messages enter here from any thread and are consumed on the session's single
        /// write thread.
        /// </summary>
        private readonly ISubject<DeviceMessage> _writeToStream = new Subject<DeviceMessage>();
        private const int _ergThrottleAmountMs = 1750;
        /// <summary>
        /// Holds only the latest trainer-mode command; a newer one overwrites it before the loop
        /// runs it.
        /// </summary>
        private ISocketCommand _queuedErgWrite;

        public WebSocketSession(
            WebSocket ws,
            DeviceLayerBroadcasts deviceLayerBroadcasts,
            IReportingService reporting,
            SerializationSettings serializationSettings,
            IJestTestsWebSocketMessageHandler jestTestsWebSocketMessageHandler)
        {
            _lifetimeManager = new LifetimeManager();

            _deviceLayerBroadcasts = deviceLayerBroadcasts;
            _reporting = reporting;
            _serializationSettings = serializationSettings;

            _webSocket = ws;
            var consumeScheduler = new EventLoopScheduler();

            _lifetimeManager.Register(
                _writeToStream.ObserveOn(consumeScheduler).Subscribe(InternalWriteMessage)
                );

            // FromAsync reads one message per subscription, and DoWhile resubscribes while the
            // socket is connected, which forms the read loop. A null stream becomes null and is
            // dropped by the empty-string filter. Publish shares that one loop between both
            // subscribers below.
            var messagesPublish = Observable
                .FromAsync(async (cancel) =>
                {
                    var messageStream = await ws.ReadMessageAsync(cancel);
                    return messageStream?.ReadToEnd();
                })
                .DoWhile(() => ws.IsConnected)
                .Where(str => !string.IsNullOrEmpty(str))
                .Publish();
                
            var throttleToken = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!throttleToken.Token.IsCancellationRequested)
                {
                    await WriteFromErgQueue(throttleToken.Token);
                }
            }, throttleToken.Token);
            
            _lifetimeManager.Register(new DelegateDisposable(() =>
            {
                throttleToken.Cancel();
            }));


            // A plain substring check decides which text is parsed as a command. Text that fails
            // to parse is reported and dropped without stopping the stream.
            messagesPublish.Where(str => str.Contains("commandType")).Subscribe(str =>
            {
                ISocketCommand socketCommandInstance;
                try
                {
                    socketCommandInstance =
                        JsonConvert.DeserializeObject<ISocketCommand>(str, _serializationSettings.Get);
                }
                catch (Exception e)
                {
                    _reporting.LogAndReport("WebSocketService", new Exception("Unable to parse command: " + str, e));
                    return;
                }

                try
                {
                    // Three trainer-mode commands within 1750 ms leave only the last in
                    // _queuedErgWrite, so the first two never run.
                    if (socketCommandInstance is SetDeviceTrainerMode setErg)
                    {
                        _queuedErgWrite = socketCommandInstance;
                        return;
                    }
                    else
                    {
                        socketCommandInstance.Execute(this);
                    }
                }
                catch (Exception e)
                {
                    _reporting.LogAndReport("WebSocketService", new Exception("Exception running command: " + str, e));
                }
            }, (e) =>
            {
                // An error or the end of reading tears down everything registered, including the
                // write subscription and the throttle loop.
                _lifetimeManager.Purge();
            }, () =>
            {
                _lifetimeManager.Purge();
            });

            messagesPublish.Subscribe(str =>
            {
                Console.WriteLine("Got websocket message " + str);
                jestTestsWebSocketMessageHandler.OnReceivedWebSocketMessage(str);
            }, (e) =>
            {
                Console.WriteLine("WebSocketSession: Saw exception reading websocket messages: " + e);
            });

            Observable.FromEventPattern<JestTestWebSocketMessage>(
                    h => jestTestsWebSocketMessageHandler.SendJestWebSocketMessage += h,
                    h => jestTestsWebSocketMessageHandler.SendJestWebSocketMessage -= h
                )
                .ObserveOn(consumeScheduler)
                .Subscribe(@event =>
                {
                    InternalWriteMessage(JsonConvert.SerializeObject(@event.EventArgs));
                })
                .RegisterWith(_lifetimeManager);
            // Connect runs only after both subscribers are attached, so neither misses the first
            // message.
            messagesPublish.Connect();
        }

        public void ActivateDeviceSession()
        {
            // A repeat call returns early, so the device broadcasts are subscribed at most once
            // per session.
            if (IsDeviceSession)
            {
                return;
            }

            IsDeviceSession = true;
            _lifetimeManager.Register(_deviceLayerBroadcasts.SubscribeToDevices(SendMessage));
        }

        public void SendMessage(DeviceMessage message)
        {
            _writeToStream.OnNext(message);
        }

        private void InternalWriteMessage(DeviceMessage message)
        {
            var messageString = JsonConvert.SerializeObject(message, _serializationSettings.Get);
            InternalWriteMessage(messageString);
        }

        private void InternalWriteMessage(string message)
        {
            // Writing after a disconnect purges every registered subscription and drops this
            // message.
            if (!_webSocket.IsConnected)
            {
                _lifetimeManager.Purge();
                return;
            }

            try
            {
                // Blocking keeps the scheduler thread busy until the write finishes, which
                // preserves message order. A failed write is only logged, that message is lost,
                // and the session continues.
                _webSocket.WriteStringAsync(message, CancellationToken.None).Wait();
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    $"WebSocketSession: Saw exception sending message '{message}', exception was: {e}");
            }
        }

        private async Task WriteFromErgQueue(CancellationToken token)
        {
            // When nothing is queued, the loop polls every 100 ms.
            if (_queuedErgWrite == null)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                return;
            }

            // Exchange takes the command and clears the field in one step, so a command arriving
            // during Execute stays queued for the next round.
            var queuedErgWrite = Interlocked.Exchange(ref _queuedErgWrite, null);
            try
            {
                queuedErgWrite.Execute(this);
            }
            catch (Exception e)
            {
                _reporting.LogAndReport("WebSocketService", new Exception("Unable to Execute command: " + e));
            }

            // After each run the loop waits 1750 ms before looking again. Cancelling the token
            // ends this wait with an exception, which stops the loop.
            await Task.Delay(_ergThrottleAmountMs, token);
        }
    }
}
