/*
 * Queue of ANT commands that can be cleared or prepared for closing one channel.
 */
namespace ElneTia.Devices.Platform.ANT.Interfaces
{
    public interface IANTCommandQueue
    {
        void Clear();
        void Enqueue(IANTCommand command);
        bool PrepareToCloseChannel(byte channel);
    }
}
