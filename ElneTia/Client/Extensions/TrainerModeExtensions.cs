using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Extensions
{
    public static class TrainerModeExtensions
    {
        /// <summary>
        /// Any mode that is neither ERG, resistance nor standard is treated as SIM.
        /// </summary>
        public static TrainerMode ToTrainerMode(this ITrainerMode mode)
        {
            if (mode is IErgMode) return TrainerMode.Erg;
            if (mode is IResistanceMode) return TrainerMode.Resistance;
            if (mode is IStandardMode) return TrainerMode.Standard;
            return TrainerMode.Sim;
        }
    }
}
