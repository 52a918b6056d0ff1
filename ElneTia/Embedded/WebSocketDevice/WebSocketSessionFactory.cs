/*
 * Keeps the services every session needs and builds a WebSocketSession for each accepted socket.
 * Each session shares the same broadcast, reporting, serialization and test-handler instances, so
 * those objects see traffic from all sessions.
 */
using ElneTia.Client.Interfaces;
using ElneTia.Embedded.WebSocketDevice.Serialization;
using vtortola.WebSockets;

namespace ElneTia.Embedded.WebSocketDevice
{
    public class WebSocketSessionFactory
    {
        private readonly DeviceLayerBroadcasts _deviceLayerBroadcasts;
        private readonly IReportingService _reportingService;
        private readonly SerializationSettings _serializationSettings;
        private readonly IJestTestsWebSocketMessageHandler _jestTestsWebSocketMessageHandler;

        public WebSocketSessionFactory(
            DeviceLayerBroadcasts deviceLayerBroadcasts,
            IReportingService reportingService,
            SerializationSettings serializationSettings,
            IJestTestsWebSocketMessageHandler jestTestsWebSocketTransceiver
        )
        {
            _deviceLayerBroadcasts = deviceLayerBroadcasts;
            _reportingService = reportingService;
            _serializationSettings = serializationSettings;
            _jestTestsWebSocketMessageHandler = jestTestsWebSocketTransceiver;
        }

        /// <summary>
        /// Constructing the session starts its read loop and throttle task at once, so the caller
        /// receives a live session.
        /// </summary>
        public WebSocketSession CreateSession(WebSocket ws)
        {
            return new WebSocketSession(ws, _deviceLayerBroadcasts, _reportingService, _serializationSettings,
                _jestTestsWebSocketMessageHandler);
        }
    }
}
