/*
 * Client-side trainer mode that extends the shared one with SetMode, which takes the trainer
 * device as its argument.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ITrainerMode : ElneTia.Shared.Services.Interfaces.ITrainerMode
    {
        void SetMode(ITrainerDevice trainerDevice);
    }
}
