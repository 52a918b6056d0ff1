/*
 * Implements the jest message handler as a no-op: both methods ignore their input and neither
 * event is ever raised, so subscribers receive nothing.
 */
using System;

namespace ElneTia.Embedded
{
    public class DummyJestTestsWebSocketTransceiver : IJestTestsWebSocketMessageHandler
    {
        public event EventHandler<JestTestWebSocketMessage> SendJestWebSocketMessage;
        public event EventHandler<string> ReceiveJestWebSocketMessage;

        public void OnReceivedWebSocketMessage(string message)
        {
        }

        public void SendToJestWebSocketMessage(IJestTestsHardwareConnector handler, JestTestWebSocketMessage message)
        {
        }
    }
}
