/*
 * Enumerates connection stages, from disconnected through connecting to connected, plus
 * interruption and failure.
 */
namespace ElneTia.Client.Desktop.Data {
    public enum ConnectableState {
        Disconnected,
        Connecting,
        Connected,
        Interrupted,
        Disconnecting,
        ConnectionFailure
    }
}
