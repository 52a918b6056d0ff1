/*
 * Sets a trainer's mode from the shared TrainerMode enum.
 */
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface ITrainerController
    {
        void SetMode(TrainerMode mode);
    }
}
