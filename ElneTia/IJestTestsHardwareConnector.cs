/// <summary>
/// Accepts raw web socket message text for Jest tests, with its sender.
/// </summary>
public interface IJestTestsHardwareConnector
{
  void OnReceivedWebSocketMessage(object source, string message);
}
