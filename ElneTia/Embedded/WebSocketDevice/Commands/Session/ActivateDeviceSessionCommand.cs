namespace ElneTia.Embedded.WebSocketDevice.Commands.Session
{
    /// <summary>
    /// Command from the app to the Electron server to the app telling it to start processing device messages.  This
    /// will only be sent when a proper heartbeat connection has been validated.
    /// 
    /// This command is used by the client when the app is started to request device information, and also periodically
    /// by the Electron server as a heartbeat to confirm the client is still responding.
    /// </summary>
    public class ActivateDeviceSessionCommand : ISocketCommand
    {
        /// <summary>
        /// Starts or refreshes the device session whenever this command is received.
        /// </summary>
        public void Execute(WebSocketSession session)
        {
            session.ActivateDeviceSession();
        }
    }
}
