/*
 * Common contract for socket commands; Execute runs one against a WebSocketSession.
 */
namespace ElneTia.Embedded.WebSocketDevice.Commands
{
    public interface ISocketCommand
    {
        void Execute(WebSocketSession session);

    }
}
