/*
 * Records commands of any IRecordedCommand type, with a separate Initialize method.
 */
namespace ElneTia.Devices.Recording.Interfaces
{
    public interface IRecorder
    {
        void Initialize();
        void Record<TRecordedCommand>(TRecordedCommand command) where TRecordedCommand : IRecordedCommand;
    }
}
