/*
 * Saves trainer settings, and gets trainer settings for a given device.
 */
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface ITrainerService
    {
        void Save(TrainerSettings settings);
        TrainerSettings Get(Device device);
    }
}
