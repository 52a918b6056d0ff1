/*
 * Declares how a trainer's test mode is fetched for a member and saved for a trainer.
 */
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client
{
    public interface ITrainerModeManager
    {
        ITrainerMode GetTestMode(ITrainerDevice device, int memberId);
        void TrySaveTestMode(ITrainerMode mode, ITrainerDevice trainer);
    }
}
