/*
 * Contract for Jest test web socket traffic: one method sends a message through a given connector,
 * another takes incoming text.
 */
using System;

namespace ElneTia.Embedded
{
    public interface IJestTestsWebSocketMessageHandler
    {
        event EventHandler<JestTestWebSocketMessage> SendJestWebSocketMessage;

        event EventHandler<string> ReceiveJestWebSocketMessage;

        void SendToJestWebSocketMessage(IJestTestsHardwareConnector connector, JestTestWebSocketMessage message);

        void OnReceivedWebSocketMessage(string message);
    }
}
