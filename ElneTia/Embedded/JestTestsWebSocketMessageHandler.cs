/*
 * Relays jest messages through events: an outgoing message is raised with the connector as sender,
 * and an incoming string is raised with this handler as sender.
 */
using System;

namespace ElneTia.Embedded
{
    public class JestTestsWebSocketMessageHandler : IJestTestsWebSocketMessageHandler
    {
        public event EventHandler<JestTestWebSocketMessage> SendJestWebSocketMessage;
        public event EventHandler<string> ReceiveJestWebSocketMessage;

        public void SendToJestWebSocketMessage(IJestTestsHardwareConnector connector, JestTestWebSocketMessage message)
        {
            // With no subscriber the null-conditional drops the message silently.
            SendJestWebSocketMessage?.Invoke(connector, message);
        }

        public void OnReceivedWebSocketMessage(string str)
        {
            ReceiveJestWebSocketMessage?.Invoke(this, str);
        }
    }
}
