/*
 * Contract for closing channels through a given Bluegiga hardware connector.
 */
namespace ElneTia.Devices.HAL.Bluegiga.Interfaces
{
    public interface IBluegigaChannelCloser
    {
        void CloseChannels(IBluegigaHardwareConnector bluegigaHardwareConnector);
    }
}
